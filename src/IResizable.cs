/*
 * Contract for objects that are adjusted by a size delta and a position delta, both Vector2.
 */
using UnityEngine;

public interface IResizable {
    void Resize(Vector2 deltaSize, Vector2 deltaPosition);
}
