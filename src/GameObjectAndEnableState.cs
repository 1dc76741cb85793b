/*
 * Read-only pairing of a GameObject with an enabled flag, both fixed at construction.
 */
using UnityEngine;

public class GameObjectAndEnableState {
    public GameObject GameObject { get; }

    public bool Enabled { get; }

    public GameObjectAndEnableState(GameObject gameObject, bool enabled) {
        GameObject = gameObject;
        Enabled = enabled;
    }
    
}
