/*
 * Generate returns a new Storyline whose Checkpoints list is empty; StoryCheckpoint.Type defines a
 * single value, INTRO.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class StoryCheckpoint {
    public enum Type {
        INTRO,
    }
}

[Serializable]
public class Storyline {
    public List<StoryCheckpoint.Type> Checkpoints = new List<StoryCheckpoint.Type>();
}

public static class Storyteller {
    public static Storyline Generate() {
        return new Storyline();
    }
}
