/*
 * Empty class whose only member is a parameterless constructor.
 */
using UnityEngine;

class singleCarve {
    public singleCarve() {
    }
}
