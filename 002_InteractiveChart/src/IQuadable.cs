/*
 * Implementers report a 2D position as a Vector2 through GetPosition.
 */
using UnityEngine;

public interface IQuadable {
	Vector2 GetPosition();
}
