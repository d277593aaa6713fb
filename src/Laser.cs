using UnityEngine;

//This is the dummy class file for the laser module
class Laser {

    public Laser() {
    }

    /// <summary>
    /// Static, so every Laser instance and caller shares these defaults.
    /// </summary>
    public static double laserPowerPercent = 0.5;
    public static int laserFeedRate = 1000;
    public static bool laserAlreadyOn = false;
}
