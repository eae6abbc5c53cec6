/*
 * Handles keyboard shortcuts for the mod menu's actions, each with two key slots saved as config
 * entries. BindActions builds the list and its defaults. RunBinds either fires actions whose keys
 * went down or, while bindWait holds an action index, captures the next key for bindWaitSlot. A
 * key already held by another action or by the game's keyboard maps is parked in pending instead
 * of being applied, and AssignBind later commits it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using Rewired;
using UnityEngine;
using RoR2;

namespace RoR2ModMenu {
    internal class BindAction {
        public string id, en, ru, uk;
        public ConfigEntry<KeyCode> k1, k2;       // slot1 / slot2
        public KeyCode d1, d2;                    // defaults
        public Action run;
        /// <summary>
        /// Slot 0 reads k1; any other slot number reads k2, and Set below follows the same rule.
        /// </summary>
        public KeyCode Get(int slot) => slot == 0 ? k1.Value : k2.Value;
        public void Set(int slot, KeyCode k) { if (slot == 0) k1.Value = k; else k2.Value = k; }
    }

    internal class PendingBind { public int action, slot; public KeyCode key; public string holders; public bool gameConflict; }

    public partial class ModMenu
    {
        List<BindAction> binds;
        int bindWait = -1, bindWaitSlot;   // the action and slot waiting for a key; -1: none
        PendingBind pending;

        /// <summary>
        /// Config keys are the id plus "1" or "2" under "Binds"; for example "heal" gives heal1 and
        /// heal2, and the second slot always defaults to None.
        /// </summary>
        BindAction Bind(string id, string en, string ru, string uk, KeyCode d1, Action run) => new BindAction
        {
            id = id, en = en, ru = ru, uk = uk, d1 = d1, d2 = KeyCode.None, run = run,
            k1 = Config.Bind("Binds", id + "1", d1, en), k2 = Config.Bind("Binds", id + "2", KeyCode.None, en + ", second key")
        };
        void BindActions() => binds = new List<BindAction>
        {
            Bind("menu", "Open / close menu", "Открыть / закрыть меню", "Відкрити / закрити меню", KeyCode.Insert, () => open = !open),
            Bind("teleporter", "To teleporter", "К телепортеру", "До телепорта", KeyCode.None, TeleportToTeleporter),
            Bind("heal", "Full heal", "Полное лечение", "Повне лікування", KeyCode.None, () => HealPlayer(Master)),
            Bind("god", "God mode", "Бессмертие", "Безсмертя", KeyCode.None, () => { if (Master != null) { var pm = ModsFor(Master); pm.god = !pm.god; Say(T("God mode: ", "Бессмертие: ", "Безсмертя: ") + (pm.god ? T("on", "вкл", "увімк") : T("off", "выкл", "вимк"))); } })
        };
        string BindName(BindAction b) => T(b.en, b.ru, b.uk);
        /// <summary>
        /// None never counts as pressed, so empty slots stay inert.
        /// </summary>
        static bool Down(KeyCode k) => k != KeyCode.None && Input.GetKeyDown(k);
        // Runs the actions whose keys went down, or, while a slot waits, gives it the key: Escape
        // cancels, Backspace clears, and a key held elsewhere waits in PendingBind.
        void RunBinds()
        {
            if (bindWait < 0) { foreach (var b in binds) if (Down(b.Get(0)) || Down(b.Get(1))) b.run(); return; }
            // The first KeyCode in enum order that went down wins, and bindWait is reset before
            // any return, so one press ends the wait.
            foreach (KeyCode k in Enum.GetValues(typeof(KeyCode)))
            {
                if (!Down(k)) continue;
                int a = bindWait;
                bindWait = -1;
                if (k == KeyCode.Escape) return;
                var key = k == KeyCode.Backspace ? KeyCode.None : k;
                // The waiting action itself is skipped, and a cleared slot (None) never reports
                // holders.
                var holders = string.Join(", ", binds.Where((b, i) => i != a && key != KeyCode.None && (b.Get(0) == key || b.Get(1) == key)).Select(BindName));
                bool game = key != KeyCode.None && GameUses(key);
                if (holders != "" || game) pending = new PendingBind { action = a, slot = bindWaitSlot, key = key, holders = holders, gameConflict = game };
                else binds[a].Set(bindWaitSlot, key);
                return;
            }
        }
        static bool GameUses(KeyCode k)
        {
            var u = LocalUserManager.GetFirstLocalUser();
            // With no local user or input player, nothing counts as a game conflict.
            return u != null && u.inputPlayer != null && u.inputPlayer.controllers.maps.GetAllMaps(ControllerType.Keyboard).Any(m => m.AllMaps.Any(x => x.keyCode == k));
        }
        void AssignBind(PendingBind p)
        {
            for (int i = 0; i < binds.Count; i++)
                for (int s = 0; s < 2; s++) if (i != p.action && binds[i].Get(s) == p.key) binds[i].Set(s, KeyCode.None);
            binds[p.action].Set(p.slot, p.key);
            pending = null;
        }
    }
}
