using System;
using BepInEx;
using BepInEx.Configuration;
using Rewired;
using UnityEngine;
using RoR2.UI;
using Assets.RoR2.Scripts.Platform;

namespace RoR2ModMenu {
    internal class BindAction {
        public string id, en, ru, uk;
        public ConfigEntry<KeyCode> k1, k2;       // slot1 / slot2
        public KeyCode d1, d2;                    // defaults
        public Action run;
        /// <summary>
        /// Slot 0 means k1; every other slot number, not only 1, reads k2, and Set below writes k2
        /// likewise.
        /// </summary>
        public KeyCode Get(int slot) => slot == 0 ? k1.Value : k2.Value;
        public void Set(int slot, KeyCode k) { if (slot == 0) k1.Value = k; else k2.Value = k; }
    }

    internal class PendingBind { public int action, slot; public KeyCode key; public string holders; public bool gameConflict; }
}
