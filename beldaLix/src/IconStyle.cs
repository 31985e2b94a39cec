/*
 * Three strings naming an icon's type, style and class, each empty by default.
 */
using System;
using System.Json;

namespace beldaLix {
    public class IconStyle {
        public string Type = "";
        public string Style = "";
        public string Class = "";
    }
}
