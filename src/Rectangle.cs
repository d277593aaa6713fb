/*
 * Holds x, y, z and a layer value, all set by the constructor.
 */
using UnityEngine;

public class Rectangle {
    public float x;
    public float y;
    public float z;
    public float layer;

    public Rectangle(float _x, float _y, float _z, float _layer) {
        x = _x;
        y = _y;
        z = _z;
        layer = _layer;
    }
}
