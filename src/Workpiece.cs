/*
 * Declares three private lists of strings, float scales and 2D origins.
 */
using System.Collections.Generic;
using UnityEngine;

class Workpiece {
    List<string> eachGCODE;
    List<float> eachGCODEScale;
    List<Vector2> eachGCODEOrigin;
    public Workpiece() {
    }
}
