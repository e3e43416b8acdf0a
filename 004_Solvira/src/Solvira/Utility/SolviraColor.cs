using System;
using System.Globalization;
using UnityEngine;

namespace Solvira.Utility
{
    /**
     * Bank of predefined Solvira color palette available in the Inspector.
     */

    public static class SolviraColor
    {
        #region *** DECLARATION ***

        // Cyan background color
        public static Color Blue_Light => HexToColor("#CBDCF8");

        // Faded blue color
        public static Color Blue_Faded => HexToColor("#8190b6");

        // Blue artwork color
        public static Color Blue => HexToColor("#2C72DC");

        // Dark blue background color
        public static Color Blue_Dark => HexToColor("#020925");

        // Very light grey background color
        public static Color Grey_Lighter => HexToColor("#D9D9D9");

        // Light grey text color
        public static Color Grey_Light => HexToColor("#C7C6C6");

        // Grey background color
        public static Color Grey => HexToColor("#3E4144");

        // Dark Grey artwork color
        public static Color Grey_Dark => HexToColor("#686868");

        // White artwork color
        public static Color White => HexToColor("#FFFFFF");

        // White artwork alternate version 1
        public static Color White_Alt_1 => HexToColor("#F8FAFF");

        // White artwork alternate version 2
        public static Color White_Alt_2 => HexToColor("#F3F6FF");

        // Orange artwork color
        public static Color Orange => HexToColor("#FF4000");

        // Black artwork color
        public static Color Black => HexToColor("#000000");

        // Green active indicator color (design)
        public static Color Green => HexToColor("#4EA72E");

        // Red error color (design)
        public static Color Red => HexToColor("#D12F2A");

        // Colors as red, green and blue 32 bytes parsing, 255 opacity default. Example of hexDiv : "#AF5", "#ff6600"
        private static Color HexToColor(string hex)
        {
            // remove "#" symbol
            string hexColorSanitized = hex.Replace("#", "");

            // parse hex values
            byte[] rgba = { 255, 255, 255, 255 };
            // Channels that are not parsed stay 255. So a 3- or 6-digit hex is fully opaque, and
            // one of any other length comes out as opaque white.
            try
            {
                if (hexColorSanitized.Length == 3 || hexColorSanitized.Length == 4)
                {
                    //hex is rgb or rgba
                    for (int i = 0; i < Mathf.Min(hexColorSanitized.Length, 4); i++)
                    {
                        // Each short digit is doubled. "#AF5" becomes "AA", "FF", "55", giving
                        // (170, 255, 85, 255).
                        rgba[i] = byte.Parse(new string(hexColorSanitized[i], 2), NumberStyles.HexNumber);
                    }
                }
                else if (hexColorSanitized.Length == 6 || hexColorSanitized.Length == 8)
                {
                    //hex is rrggbb or rrggbbaa
                    for (int i = 0; i < Mathf.Min(hexColorSanitized.Length / 2, 4); i++)
                    {
                        // Each channel takes two digits. "#2C72DC" gives 0x2C=44, 0x72=114,
                        // 0xDC=220, with alpha left at 255.
                        rgba[i] = byte.Parse(hexColorSanitized.Substring(i * 2, 2), NumberStyles.HexNumber);
                    }
                }
                else
                {
                    Debug.LogError("Error parsing hex color '" + hex + "': Invalid format");
                }
            }
            catch (Exception e)
            {
                // A bad digit stops the loop. Channels parsed before it are kept, and the rest
                // remain 255.
                Debug.LogError("Exception parsing hex color '" + hex + "': " + e.Message);
            }

            // return new color
            return new Color32(rgba[0], rgba[1], rgba[2], rgba[3]);
        }
    }

    #endregion
}
