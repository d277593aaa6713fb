/*
 * Parses one G-code or jog line into a move type, target coordinates, arc values, feed and spindle
 * speed. Axes missing from the line keep the simulated machine position read from RAWGRBL_Main.
 * Lengths are multiplied by the shared RAWGRBL_Main.scaler, which a G20 line sets to 25.4 for the
 * lines parsed after it.
 */
using UnityEngine;
using System;

public class GCodeLine {
    public float I;
    public float J;
    public float F;
    public float R;
    /// <summary>
    /// Field initializers run at construction, so each line starts from the position the simulation
    /// holds at that moment.
    /// </summary>
    public float x = RAWGRBL_Main.simulatedCNCX;
    public float y = RAWGRBL_Main.simulatedCNCY;
    public float z = RAWGRBL_Main.simulatedCNCZ;
    /// <summary>
    /// The value -1 marks that the line had no S word.
    /// </summary>
    public float S = -1f;
    public string type = "Ignore";
    public string style = "Command";
    public int direction = 1;
    public string firstCommand = "";

    public GCodeLine(string myLine) {
        myLine = myLine.ToUpper();
        // The line has already been uppercased, so this check sees the uppercase form. Comment
        // lines and empty lines leave type as "Ignore".
        if (myLine.StartsWith("(") || myLine.Equals(string.Empty)) {
            return;
        }
        // Removing the prefix lets a jog such as "$J=G91 X10" fall through to the checks below,
        // giving type Jog with x=10*scaler.
        if (myLine.StartsWith("$J=")) {
            style = "Jog";
            myLine = myLine.Replace("$J=", "");
        }
        // The trailing space keeps G0/G1 apart from G02/G03, which would otherwise also match
        // "G0".
        if (myLine.StartsWith("X") || myLine.StartsWith("Y") || myLine.StartsWith("Z") || myLine.StartsWith("G0 ") ||
            myLine.StartsWith("G1 ") || myLine.StartsWith("G01 ") || myLine.StartsWith("G00 ")) {
            type = "Line";
        } else if (myLine.StartsWith("G20")) { //change inches to mm
            RAWGRBL_Main.scaler = 25.4f;
        } else if (myLine.StartsWith("G2 ") || myLine.StartsWith("G02 ")) {
            type = "Arc";
            direction = -1;
        } else if (myLine.StartsWith("G3 ") || myLine.StartsWith("G03 ")) {
            type = "Arc";
            direction = 1;
        } else if (myLine.StartsWith("G91 ")) {
            type = "Jog";
            // Zeroing makes an axis that is not given move by 0 instead of returning to the
            // current position.
            x = 0;
            y = 0;
            z = 0;
        } else if (myLine.StartsWith("S")) {
            type = "Spindle";
        }

        // "G1 X5(note)" splits into G1, X5 and (note), so the loop stops at the comment.
        myLine = myLine.Replace("(", " (");
        string[] commands = myLine.Split(new Char[] { ' ' });
        firstCommand = commands[0];
        if (firstCommand == "G00") {
            firstCommand = "G0";
        }
        foreach (string command in commands) {
            if (command.StartsWith("X")) {
                // After G20, X1.5 becomes 38.1. A word with a bad number, such as a bare "X",
                // makes float.Parse throw.
                x = float.Parse(command.Substring(1, command.Length - 1)) * RAWGRBL_Main.scaler;
            } else if (command.StartsWith("Y")) {
                y = float.Parse(command.Substring(1, command.Length - 1)) * RAWGRBL_Main.scaler;
            } else if (command.StartsWith("Z")) {
                z = float.Parse(command.Substring(1, command.Length - 1)) * RAWGRBL_Main.scaler;
            } else if (command.StartsWith("I")) {
                I = float.Parse(command.Substring(1, command.Length - 1)) * RAWGRBL_Main.scaler;
            } else if (command.StartsWith("J")) {
                J = float.Parse(command.Substring(1, command.Length - 1)) * RAWGRBL_Main.scaler;
            } else if (command.StartsWith("R")) {
                R = float.Parse(command.Substring(1, command.Length - 1)) * RAWGRBL_Main.scaler;
            } else if (command.StartsWith("F")) {
                F = float.Parse(command.Substring(1, command.Length - 1)); //no scale change for the speed setting
            } else if (command.StartsWith("S")) {
                S = float.Parse(command.Substring(1, command.Length - 1));
            } else if (command.StartsWith("(")) {
                break;
            }
        }
    }

} //class GCodeLine
