// Stand-in for Rewired, the game's input library: a player's keyboard maps and their keys, which is
// all the plug-in reads (to warn when a bind takes a key the game uses). Not Rewired.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Rewired
{
    public enum ControllerType { Keyboard, Mouse, Joystick }
    public class ActionElementMap { public KeyCode keyCode; }
    public class ControllerMap { public ControllerType type; public readonly List<ActionElementMap> AllMaps = new List<ActionElementMap>(); }
    public class Player
    {
        public readonly ControllerHelper controllers = new ControllerHelper();
        public class ControllerHelper
        {
            public readonly MapHelper maps = new MapHelper();
            public class MapHelper
            {
                public readonly List<ControllerMap> all = new List<ControllerMap>();
                public IEnumerable<ControllerMap> GetAllMaps(ControllerType t) => all.Where(m => m.type == t);
            }
        }
    }
}
