/*
 * Fixed-size circular buffer: every slot starts as defaultValue, Add overwrites the oldest slot,
 * and Contains scans all slots.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RingBuffer<T> {
    public List<T> buffer;
    private int index;
    private int size;

    public RingBuffer(int size, T defaultValue) {
        this.size = size;
        this.buffer = new List<T>(size);
        for (int i = 0; i < size; i++) {
            this.buffer.Add(defaultValue);
        }
    }

    public void Add(T item) {
        this.buffer[this.index] = item;
        // Wraps after the last slot, so with size 3 writes go to slots 0, 1, 2, 0; until every
        // slot has been overwritten, Contains(defaultValue) is true.
        this.index = (this.index + 1) % this.size;
    }

    public bool Contains(T item) {
        return this.buffer.Contains(item);
    }
}
