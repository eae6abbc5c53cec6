/*
 * Draws every tab of the in-game menu with Unity's immediate-mode GUILayout, so each Tab method
 * runs again on every GUI event and rebuilds its rows from shared fields: catalogs, per-tab search
 * strings, sub-tab indexes, scroll positions kept in scrolls by fixed slot number, and the stat
 * multipliers. Most tabs show a loading message and return while their catalog field is null.
 * Otherwise they filter the catalog into Entry rows and pass them to ListView with a slot id, a
 * 48-pixel row height and a callback that draws each row's head and button. Tabs that edit
 * multipliers collect a changed flag and call ApplyAll once at the end instead of on every frame.
 * Every BeginHorizontal and BeginScrollView must be matched by its End call on each return path,
 * or IMGUI reports unbalanced layout groups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using Object = UnityEngine.Object;

namespace RoR2ModMenu {
public partial class ModMenu : BaseUnityPlugin
{
    // --- Items and Equipment (your own inventory) ---
    void TabItems() => ItemsView(Master != null ? Master.inventory : null, ref itemSearch, 0);
    /// <summary>
    /// When there is no local master, both tabs pass a null inventory and leave that case to
    /// ItemsView and EquipView; the trailing 0 and 1 play the same role as the 14 and 15 the
    /// per-player menu passes.
    /// </summary>
    void TabEquipment() => EquipView(Master != null ? Master.inventory : null, ref equipSearch, 1);

    // --- per-player menu ---
    void TabPlayers()
    {
        // Entries with no master are dropped here, so every index into list can safely dereference
        // master below.
        var list = PlayerCharacterMasterController.instances.Where(p => p != null && p.master != null).ToList();
        // The early return matters for the clamp below: with zero players, Mathf.Clamp(0, 0, -1)
        // would return -1 and list[-1] would throw.
        if (list.Count == 0) { Dim(T("No players yet.", "Игроков пока нет.", "Гравців поки немає.")); return; }
        // Keeps the saved selection valid when players leave; for example, selPlayer 3 with only
        // two players left becomes 1.
        selPlayer = Mathf.Clamp(selPlayer, 0, list.Count - 1);

        Dim(T("Changes work for the host only. Other players keep their own settings.",
              "Изменения работают только у хоста. Остальные игроки сохраняют свои настройки.",
              "Зміни працюють лише у хоста. Інші гравці зберігають свої налаштування."));

        GUILayout.BeginHorizontal();
        for (int i = 0; i < list.Count; i++)
        {
            var b = list[i].master.GetBody();
            // The label is the player name, then the body's display name only while a body exists,
            // then a marker when this master is the local Master.
            string nm = PlayerName(list[i]) + (b != null ? "  (" + b.GetDisplayName() + ")" : "")
                        + (list[i].master == Master ? "  [" + T("you","вы","ви") + "]" : "");
            // A toggle returns true while it is on, so the extra selPlayer != i check makes only a
            // newly clicked chip change the selection; clicking the selected chip turns it off for
            // that frame and the selection stays, so the chips behave as radio buttons.
            if (GUILayout.Toggle(selPlayer == i, nm, sChip, GUILayout.Height(28)) && selPlayer != i)
                selPlayer = i;
        }
        GUILayout.EndHorizontal();

        var cm = list[selPlayer].master;
        var cb = cm.GetBody();
        // pm is the object whose fields the Stats sub-tab and the god switch write; the same
        // object is read again on every frame, so edits persist across redraws.
        var pm = ModsFor(cm);

        string[] sub = new[] { T("Overview","Обзор","Огляд"), T("Items","Предметы","Предмети"), T("Equipment","Снаряжение","Спорядження"), T("Stats","Статы","Стати") };
        // plSub picks the sub-tab: 0 overview, 1 items, 2 equipment, 3 stats.
        plSub = GUILayout.Toolbar(plSub, sub, sChip, GUILayout.Height(28));
        GUILayout.Space(4);

        // Items and Equipment return before the scroll view below opens, so no EndScrollView is
        // owed on those paths. Any early return added after it must call EndScrollView first, as
        // the Stats branch and the end of the overview do.
        if (plSub == 1) { ItemsView(cm.inventory, ref plItemSearch, 14); return; }
        if (plSub == 2) { EquipView(cm.inventory, ref plEquipSearch, 15); return; }
        // Slot 16 of scrolls holds this view's scroll position between frames.
        scrolls[16] = GUILayout.BeginScrollView(scrolls[16]);

        if (plSub == 3)
        {
            // Each slider row compares the returned value with the field before storing it, so ch
            // becomes true if any slider moved on this frame.
            bool ch = false;
            float v;
            // The last argument of each row matches the value Reset all restores for that field: 1
            // for multipliers, 0 for the additive armor and crit chance.
            v = SliderRowReset(T("Max health x","Макс. здоровье x","Макс. здоров'я x"), pm.hp, 0.1f, 20f, "0.0", 1f); ch |= (v != pm.hp); pm.hp = v;
            v = SliderRowReset(T("Damage x","Урон x","Шкода x"), pm.dmg, 0.1f, 20f, "0.0", 1f);     ch |= (v != pm.dmg); pm.dmg = v;
            v = SliderRowReset(T("Move speed x","Скорость бега x","Швидкість бігу x"), pm.spd, 0.5f, 10f, "0.0", 1f); ch |= (v != pm.spd); pm.spd = v;
            v = SliderRowReset(T("Attack speed x","Скорость атаки x","Швидкість атаки x"), pm.atk, 0.5f, 10f, "0.0", 1f); ch |= (v != pm.atk); pm.atk = v;
            v = SliderRowReset(T("Jump power x","Высота прыжка x","Висота стрибка x"), pm.jump, 0.5f, 5f, "0.0", 1f); ch |= (v != pm.jump); pm.jump = v;
            v = SliderRowReset(T("Armor +","Броня +","Броня +"), pm.armor, -100f, 1000f, "0", 0f);    ch |= (v != pm.armor); pm.armor = v;
            v = SliderRowReset(T("Crit chance +%","Шанс крита +%","Шанс крита +%"), pm.critChance, 0, 100, "0", 0); ch |= (v != pm.critChance); pm.critChance = v;
            v = SliderRowReset(T("Crit damage x","Урон крита x","Шкода крита x"), pm.critDmg, 1f, 20f, "0.0", 1f); ch |= (v != pm.critDmg); pm.critDmg = v;

            if (Btn(T("Reset all","Сбросить всё","Скинути все"), GUILayout.Width(220)))
            { pm.hp = pm.dmg = pm.spd = pm.atk = pm.jump = pm.critDmg = 1f; pm.armor = 0f; pm.critChance = 0f; ch = true; }
            if (ch) ApplyAll();
            // Closes the scroll view opened above before returning, keeping the layout groups
            // balanced.
            GUILayout.EndScrollView();
            return;
        }
        // ---- Overview ----
        Section(PlayerName(list[selPlayer]));
        // The health line needs both the body and its health component; money is read from the
        // master, which exists even while the player is dead.
        if (cb != null && cb.healthComponent != null)
            Dim(T("Health","Здоровье","Здоров'я") + ": " + cb.healthComponent.health.ToString("0") + " / " + cb.healthComponent.fullHealth.ToString("0")
              + "     " + T("Level","Уровень","Рівень") + ": " + cb.level.ToString("0")
              + "     " + T("Gold","Золото","Золото") + ": " + cm.money);
        else
            Dim(T("Dead or no body.","Мёртв или нет тела.","Мертвий або немає тіла."));

        // isHost is true when the selected player is the local one, which hides Kick and disables
        // the teleport buttons for yourself.
        bool isHost = cm == Master;
        pm.god = Sw(pm.god, T("God mode","Бессмертие","Безсмертя"));

        GUILayout.BeginHorizontal();
        if (Btn(T("Full heal","Полное лечение","Повне лікування"), GUILayout.Width(220))) HealPlayer(cm);
        if (Btn(T("Revive","Воскресить","Воскресити"), GUILayout.Width(220))) RevivePlayer(cm);
        if (Btn(T("Kill","Убить","Вбити"), GUILayout.Width(220))) KillPlayer(cm);
        GUILayout.EndHorizontal();

        GUILayout.BeginHorizontal();
        if (Btn(T("Clear inventory","Очистить инвентарь","Очистити інвентар"), GUILayout.Width(220))) ClearInventory(cm.inventory);
        if (!isHost)
        {
            // Arming is keyed by the master's instance id, so selecting a different player shows
            // the normal label again.
            int iid = cm.GetInstanceID();
            // Two clicks are needed to kick: the first arms for four seconds of unscaled time. For
            // example, a click at t=10 arms until 14; a click at 12 kicks, while a click at 15
            // only re-arms until 19.
            bool armed = kickArmedId == iid && Time.unscaledTime < kickArmedUntil;
            if (GUILayout.Button(armed ? T("Click again to kick","Нажмите ещё раз - кикнуть","Натисніть ще раз - кікнути") : T("Kick from game","Кикнуть из игры","Кікнути з гри"), armed ? sBtnAccent : sBtn, GUILayout.Width(260)))
            {
                // Clearing kickArmedId after the kick stops a later click from kicking again
                // without re-arming.
                if (armed) { KickPlayer(list[selPlayer]); kickArmedId = 0; }
                else { kickArmedId = iid; kickArmedUntil = Time.unscaledTime + 4f; }
            }
        }
        GUILayout.EndHorizontal();

        Section(T("Money","Деньги","Гроші"));
        GUILayout.BeginHorizontal();
        plMoneyStr = GUILayout.TextField(plMoneyStr, sField, GUILayout.Width(120), GUILayout.Height(28));
        // TryParse runs only after a click because && short-circuits; text with signs, letters or
        // a value above 4294967295 fails to parse and the click does nothing.
        if (BtnA(T("Add","Добавить","Додати"), GUILayout.Width(130)) && uint.TryParse(plMoneyStr, out var ma)) { cm.GiveMoney(ma); Say("+$" + ma); }
        // Set writes the master's money field directly instead of adding to it.
        if (Btn(T("Set","Задать","Задати"), GUILayout.Width(130)) && uint.TryParse(plMoneyStr, out var ms)) { cm.money = ms; Say("$" + ms); }
        if (Btn("+$100k", GUILayout.Width(130))) cm.GiveMoney(100000);
        GUILayout.EndHorizontal();

        Section(T("Teleport","Телепорт","Телепорт"));
        var tgt = Body;
        // The current GUI.enabled is saved so the disabled state only covers the two teleport
        // buttons and is restored after them.
        bool en = GUI.enabled;
        // The two buttons are enabled only when the selected player is someone else, has a body,
        // and you have a body too.
        GUI.enabled = en && !isHost && cb != null && tgt != null;
        GUILayout.BeginHorizontal();
        // The checks after the click repeat the enabled condition at the call site; your own body
        // lands one unit above the selected player's core position.
        if (BtnA(T("Go to player","К игроку","До гравця"), GUILayout.Width(220)) && cb != null)
            TeleportMe(cb.corePosition + Vector3.up, PlayerName(list[selPlayer]));
        if (Btn(T("Bring player to me","Игрока ко мне","Гравця до мене"), GUILayout.Width(220)) && cb != null && tgt != null)
        {
            // Moves the selected player's body to one unit above your core position.
            TeleportHelper.TeleportBody(cb, tgt.corePosition + Vector3.up);
            Say(T("Brought: ","Перенесён: ","Перенесено: ") + PlayerName(list[selPlayer]));
        }
        GUILayout.EndHorizontal();
        // Restores the saved GUI.enabled so controls drawn after this section keep their earlier
        // state.
        GUI.enabled = en;

        GUILayout.EndScrollView();
    }

    // --- Character switch ---
    void TabCharacter()
    {
        // Until the survivors catalog is filled, the tab only shows the loading message.
        if (survivors == null) { Dim(T("Catalog is loading...", "Каталог загружается...", "Каталог завантажується...")); return; }
        showAllBodies = Sw(showAllBodies, T("Show all bodies (monsters, bosses...)","Показать все тела (монстры, боссы...)","Показати всі тіла (монстри, боси...)"));
        charSearch = SearchField(charSearch);
        Dim(T("Your position and items are kept. Characters from a DLC you do not own (or that is off in this run) are grayed out.",
              "Позиция и предметы сохраняются. Персонажи из DLC, которого нет у вас (или оно выключено в этом забеге), показаны серым.",
              "Позиція та предмети зберігаються. Персонажі з DLC, якого у вас немає (або воно вимкнено в цьому забігу), показані сірим."));
        var src = showAllBodies ? allBodies : survivors;
        // Lock reasons are refreshed before filtering so lockWhy matches the current run; a
        // non-null lockWhy marks an entry as unavailable.
        RefreshLocks(src);
        var filtered = Filter(src, charSearch);
        // Available entries come first, then a header row and the locked ones. For example, 10
        // matches with 3 locked give 7 rows, the header and 3 rows: 11 entries.
        var availOnly = filtered.Where(e => e.lockWhy == null).ToList();
        var lockedOnly = filtered.Where(e => e.lockWhy != null).ToList();
        var splitList = new List<Entry>(availOnly);
        // The header row is added only when at least one match is locked.
        if (lockedOnly.Count > 0)
        {
            var hdr = new Entry(); hdr.header = true; hdr.name = T("Unavailable (DLC)", "Недоступны (DLC)", "Недоступні (DLC)"); hdr.color = cOff;
            splitList.Add(hdr);
            splitList.AddRange(lockedOnly);
        }
        ListView(3, splitList, 48f, (e, r) =>
        {
            bool bad = e.lockWhy != null;
            // The row's subtitle shows the lock reason for a locked entry, otherwise the prefab
            // name or an empty string.
            RowHead(e, r, bad ? e.lockWhy : (e.prefab != null ? e.prefab.name : ""), bad, false);
            Rect bt = RowBtn(r);
            // For a locked entry the button is drawn in the off style and its result is ignored,
            // so clicking it does nothing.
            if (bad) GUI.Button(bt, T("Locked","Недоступно","Недоступно"), sBtnOff);
            else if (GUI.Button(bt, T("Play as","Играть","Грати"), sBtnAccent)) SwitchCharacter(e);
        });
    }

    // --- Teleport ---
    void TabTeleport()
    {
        // One row above the tabs: straight to the current stage's teleporter wherever it was put.
        if (FindTeleporter() != null)
        {
            // FindTeleporter runs on every draw; without a result the button below is drawn in the
            // off style and its click is ignored.
            if (BtnA(T("To teleporter (boss portal)","К телепортеру (портал босса)","До телепорта (портал боса)"),
                     GUILayout.Width(340), GUILayout.Height(28))) TeleportToTeleporter();
        }
        else GUILayout.Button(T("Teleporter not found on this stage","Телепортер на этой локации не найден","Телепорт на цій локації не знайдено"),
                              sBtnOff, GUILayout.Width(340), GUILayout.Height(28));
        GUILayout.Space(2);
        string[] sub = new[] { T("Stages","Локации","Локації"), T("Allies","Союзники","Союзники"), T("Objects","Объекты","Об'єкти"), T("Portals","Порталы","Портали") };
        // tpSub picks the sub-tab: 0 stages, 1 allies, 2 objects, 3 portals; objects is the case
        // that falls through past every if below.
        tpSub = GUILayout.Toolbar(tpSub, sub, sChip, GUILayout.Height(28));
        GUILayout.Space(4);

        if (tpSub == 3)
        {
            var pl = new List<Entry>();
            foreach (var info in portals)
            {
                // Portals whose object has been destroyed are skipped, so they never reach the
                // list.
                if (info.go == null) continue;
                Entry e = new Entry(); e.name = info.name; e.sub = info.dist.ToString("0") + " m"; e.data = info;
                pl.Add(e);
            }
            // Returning on an empty list guarantees pl[0] exists for the nearest-portal button.
            if (pl.Count == 0) { Dim(T("No portals on this stage yet (they appear after the teleporter event or in special places).", "Порталов на этой локации пока нет (они появляются после события у телепортера или в особых местах).", "Порталів на цій локації поки немає (вони з'являються після події біля телепорта або в особливих місцях).")); return; }
            // pl[0] is the first portal whose object still exists, in the order portals holds
            // them.
            if (BtnA(T("To nearest portal", "К ближайшему порталу", "До найближчого порталу"), GUILayout.Width(220), GUILayout.Height(28))) TeleportToPortal((PortalInfo)pl[0].data);
            ListView(17, pl, 48f, (e, r) =>
            {
                RowHead(e, r, e.sub, false, true);
                if (GUI.Button(RowBtn(r), T("Teleport","Телепорт","Телепорт"), sBtnAccent)) TeleportToPortal((PortalInfo)e.data);
            });
            return;
        }

        if (tpSub == 0)
        {
            // The stage list waits for the scenes catalog, like the other catalog tabs.
            if (scenes == null) { Dim(T("Catalog is loading...", "Каталог загружается...", "Каталог завантажується...")); return; }
            sceneSearch = SearchField(sceneSearch);
            var filtered = Filter(scenes, sceneSearch);
            ListView(4, filtered, 48f, (e, r) =>
            {
                RowHead(e, r, e.sub);
                if (GUI.Button(RowBtn(r), T("Go","Перейти","Перейти"), sBtnAccent)) GoToStage(e);
            });
            return;
        }

        if (tpSub == 1)
        {
            // Allies = bodies on the player team other than your own.
            var me = Body;
            var list = new List<Entry>();
            // Every body on the player team is listed except your own and any null or bodiless
            // member.
            foreach (var tm in TeamComponent.GetTeamMembers(TeamIndex.Player))
            {
                if (tm == null || tm.body == null || tm.body == me) continue;
                Entry e = new Entry(); e.name = tm.body.GetDisplayName();
                string pn = tm.body.GetUserName();
                // The subtitle is the body's user name when it has one, otherwise an empty string.
                e.sub = string.IsNullOrEmpty(pn) ? "" : pn;
                if (tm.body.portraitIcon != null) e.tex = tm.body.portraitIcon;
                e.data = tm.body;
                list.Add(e);
            }
            if (list.Count == 0) { Dim(T("No allies right now.", "Союзников сейчас нет.", "Союзників зараз немає.")); return; }
            ListView(5, list, 48f, (e, r) =>
            {
                RowHead(e, r, e.sub);
                // e.data holds the body captured when the list was built; comparing it with null
                // uses Unity's overload, so a body destroyed since then returns true here and the
                // row shows no buttons.
                var b = (CharacterBody)e.data; if (b == null) return;
                // RowBtnAt with 1 and 0 places two buttons in the row; Bring also needs your own
                // body as the destination.
                if (GUI.Button(RowBtnAt(r, 1), T("Go to","К нему","До нього"), sBtnAccent)) TeleportMe(b.corePosition + Vector3.up, e.name);
                if (GUI.Button(RowBtnAt(r, 0), T("Bring","К себе","До себе"), sBtn) && me != null)
                { TeleportHelper.TeleportBody(b, me.corePosition + Vector3.up); Say(T("Brought: ","Перенесён: ","Перенесено: ") + e.name); }
            });
            return;
        }

        // The objects sub-tab lists every scanned item whose object still exists; the second
        // argument to ScanEntry is true when the item's group is zero or above.
        var wl = new List<Entry>();
        foreach (var s in scan)
        {
            if (s.go == null) continue;
            wl.Add(ScanEntry(s, s.group >= 0));
        }
        if (wl.Count == 0) { Dim(T("Nothing found.", "Ничего не найдено.", "Нічого не знайдено.")); return; }
        ListView(6, wl, 48f, (e, r) =>
        {
            RowHead(e, r, e.sub);
            var s = (ScanItem)e.data;
            // The object is checked again at click time because the list may be a frame old; you
            // land 1.5 units above it.
            if (GUI.Button(RowBtn(r), T("Teleport","Телепорт","Телепорт"), sBtnAccent) && s.go != null)
                TeleportMe(s.go.transform.position + Vector3.up * 1.5f, s.name);
        });
    }

    // --- Drones ---
    void TabDrones()
    {
        // Drones wait for their catalog; CountRow sets the count passed to Summon below.
        if (drones == null) { Dim(T("Catalog is loading...", "Каталог загружается...", "Каталог завантажується...")); return; }
        CountRow();
        droneSearch = SearchField(droneSearch);
        Dim(T("Drones appear at the point you are aiming at and follow you.",
              "Дроны появляются там, куда вы целитесь, и следуют за вами.",
              "Дрони з'являються там, куди ви цілитесь, і йдуть за вами."));
        // Groups 2, 1 and 0 get the red, green and gray headers; any other group value falls under
        // "Other drones".
        var flat = WithHeaders(Filter(drones, droneSearch), e => e.group,
            g => g == 2 ? T("Legendary drones (red)", "Легендарные дроны (красные)", "Легендарні дрони (червоні)") :
                 g == 1 ? T("Uncommon drones (green)", "Необычные дроны (зелёные)", "Незвичайні дрони (зелені)") :
                 g == 0 ? T("Common drones (gray)", "Обычные дроны (серые)", "Звичайні дрони (сірі)") :
                          T("Other drones", "Прочие дроны", "Інші дрони"));
        ListView(7, flat, 48f, (e, r) =>
        {
            // ExpansionLock is checked for every drawn row; null means the drone can be summoned.
            string locked = ExpansionLock(e);
            RowHead(e, r, locked ?? "", locked != null, false);
            Rect bt = RowBtn(r);
            if (locked != null) GUI.Button(bt, T("Locked","Недоступно","Недоступно"), sBtnOff);
            else if (GUI.Button(bt, T("Summon","Призвать","Призвати"), sBtnAccent)) Summon(e.prefab, TeamIndex.Player, true, count, e.name);
        });
    }

    // --- Spawn (enemies) ---
    void TabSpawn()
    {
        if (enemies == null) { Dim(T("Catalog is loading...", "Каталог загружается...", "Каталог завантажується...")); return; }
        CountRow();
        GUILayout.BeginHorizontal();
        GUILayout.Label(T("Team", "Команда", "Команда"), sDim, GUILayout.Width(80));
        // spawnTeam is 2 for enemies and 1 for allies; both toggles set it, so they act as radio
        // buttons.
        if (GUILayout.Toggle(spawnTeam == 2, T("Enemies", "Враги", "Вороги"), sChip, GUILayout.Width(130), GUILayout.Height(28))) spawnTeam = 2;
        if (GUILayout.Toggle(spawnTeam == 1, T("Allies", "Союзники", "Союзники"), sChip, GUILayout.Width(130), GUILayout.Height(28))) spawnTeam = 1;
        GUILayout.EndHorizontal();
        enemySearch = SearchField(enemySearch);
        var filtered = Filter(enemies, enemySearch);
        ListView(8, filtered, 48f, (e, r) =>
        {
            RowHead(e, r, e.sub);
            if (GUI.Button(RowBtn(r), T("Spawn", "Создать", "Створити"), sBtnAccent))
                Summon(e.prefab, spawnTeam == 1 ? TeamIndex.Player : TeamIndex.Monster, spawnTeam == 1, count, e.name);
        });
    }

    // --- Stats ---
    string[] CatNames() { return new[] { T("Player","Игрок","Гравець"), T("Allies","Союзники","Союзники"), T("Enemies","Враги","Вороги"), T("Bosses","Боссы","Боси") }; }

    /// <summary>
    /// The category index c runs over the same four entries as CatNames, so c indexes hpMul, dmgMul
    /// and cats together.
    /// </summary>
    void TabStats()
    {
        // Slot 9 of scrolls holds this tab's scroll position.
        scrolls[9] = GUILayout.BeginScrollView(scrolls[9]);
        Dim(T("Multipliers apply to existing and newly spawned bodies (host only).",
              "Множители применяются к текущим и новым существам (только у хоста).",
              "Множники застосовуються до поточних і нових істот (лише у хоста)."));
        string[] cats = CatNames();
        bool ch = false;
        for (int c = 0; c < 4; c++)
        {
            Section(cats[c]);
            float v;
            // Slider changes are detected the same way as in the per-player stats: compare, then
            // store.
            v = SliderRowReset(T("Max health x","Макс. здоровье x","Макс. здоров'я x"), hpMul[c], 0.1f, 20f, "0.0", 1f);  ch |= (v != hpMul[c]);  hpMul[c] = v;
            v = SliderRowReset(T("Damage x","Урон x","Шкода x"), dmgMul[c], 0.1f, 20f, "0.0", 1f);     ch |= (v != dmgMul[c]); dmgMul[c] = v;
            GUILayout.BeginHorizontal(); GUILayout.Space(190);
            // Each preset sets both health and damage of the current category to the same factor,
            // for example x10 sets both to 10.
            float[] pre = { 1f, 2f, 5f, 10f, 50f, 100f };
            foreach (var x in pre)
            {
                if (GUILayout.Button("x" + x, sChip, GUILayout.Width(64), GUILayout.Height(28))) { hpMul[c] = x; dmgMul[c] = x; ch = true; }
            }
            GUILayout.EndHorizontal();
        }
        GUILayout.Space(8);
        if (Btn(T("Reset all to x1", "Сбросить всё на x1", "Скинути все на x1"), GUILayout.Width(220)))
        { for (int c = 0; c < 4; c++) { hpMul[c] = 1f; dmgMul[c] = 1f; } speedMul = 1f; atkSpeedMul = 1f; jumpMul = 1f; ch = true; }
        // ApplyAll runs once per frame at most, and only when something changed.
        if (ch) ApplyAll();
        GUILayout.EndScrollView();
    }

    // --- Music ---
    void TabMusic()
    {
        // The track list waits for its catalog like the other tabs.
        if (tracks == null) { Dim(T("Catalog is loading...", "Каталог загружается...", "Каталог завантажується...")); return; }
        GUILayout.BeginHorizontal();
        if (Btn(T("Reset", "Сбросить", "Скинути"), GUILayout.Width(160))) ResetMusic();
        // A null musicOverride shows "-" instead of a track name.
        Dim(T("Playing instead of the stage's music: ", "Вместо музыки локации: ", "Замість музики локації: ") + (musicOverride != null ? musicOverride.cachedName : "-"));
        GUILayout.EndHorizontal();
        musicSearch = SearchField(musicSearch);
        ListView(2, Filter(tracks, musicSearch), 48f, (e, r) =>
        {
            // Trim drops the two joining spaces when sub or extra is empty; with both empty the
            // subtitle is "".
            RowHead(e, r, (e.sub + "  " + e.extra).Trim(), false, true);
            if (GUI.Button(RowBtn(r), T("Play", "Играть", "Грати"), sBtnAccent)) PlayTrack(e);
        });
    }

    // --- Binds ---
    void TabBinds()
    {
        scrolls[10] = GUILayout.BeginScrollView(scrolls[10]);
        Dim(T("Click a slot, then press a key. Escape cancels, Backspace clears the slot.",
              "Нажмите на слот, затем клавишу. Escape - отмена, Backspace очищает слот.",
              "Натисніть на слот, потім клавішу. Escape - скасування, Backspace очищає слот."));
        // A non-null pending means a chosen key is already taken and waits for Assign or Cancel;
        // holders names other binds using it, and gameConflict adds the game's own controls.
        if (pending != null)
        {
            var who = new List<string>();
            if (pending.holders != "") who.Add(pending.holders);
            if (pending.gameConflict) who.Add(T("the game's own controls", "управление самой игры", "керування самої гри"));
            Section(pending.key + T(" is already used by: ", " уже используется: ", " вже використовується: ") + string.Join(", ", who));
            GUILayout.BeginHorizontal();
            // Assign hands the whole pending object to AssignBind; Cancel only drops it, leaving
            // the bind unchanged.
            if (BtnA(T("Assign", "Назначить", "Призначити"), GUILayout.Width(180))) AssignBind(pending);
            if (Btn(T("Cancel", "Отмена", "Скасувати"), GUILayout.Width(180))) pending = null;
            GUILayout.EndHorizontal();
        }
        for (int i = 0; i < binds.Count; i++)
        {
            var b = binds[i];
            GUILayout.BeginHorizontal();
            GUILayout.Label(BindName(b), sLabel, GUILayout.Width(260));
            // Each bind has two key slots; clicking one stores its row and slot in bindWait and
            // bindWaitSlot and clears any pending conflict.
            for (int s = 0; s < 2; s++)
                if (GUILayout.Button(bindWait == i && bindWaitSlot == s ? T("Press a key...", "Нажмите клавишу...", "Натисніть клавішу...") : b.Get(s).ToString(), sBtn, GUILayout.Width(170)))
                { bindWait = i; bindWaitSlot = s; pending = null; }
            // Reset writes d1 into slot 0 and d2 into slot 1.
            if (Btn(T("Reset", "Сброс", "Скинути"), GUILayout.Width(100))) { b.Set(0, b.d1); b.Set(1, b.d2); }
            GUILayout.EndHorizontal();
        }
        GUILayout.EndScrollView();
    }

    // --- Settings ---
    void TabSettings()
    {
        // Slot 11 of scrolls holds the settings scroll position.
        scrolls[11] = GUILayout.BeginScrollView(scrolls[11]);
        Section(T("Theme", "Тема", "Тема"));
        // The theme grid is five columns wide and its result is written straight back to the
        // config entry.
        cfgTheme.Value = GUILayout.SelectionGrid(cfgTheme.Value, ThemeNames(), 5, sChip);
        // The theme index just before TCustomGradient gets one color field; TCustomGradient itself
        // gets two fields for the gradient's ends.
        if (cfgTheme.Value == TCustomGradient - 1) cfgAccentHex.Value = HexField(T("Color", "Цвет", "Колір"), cfgAccentHex.Value);
        if (cfgTheme.Value == TCustomGradient) { cfgGradAHex.Value = HexField(T("From", "От", "Від"), cfgGradAHex.Value); cfgGradBHex.Value = HexField(T("To", "До", "До"), cfgGradBHex.Value); }
        // A hex that FromHex rejects leaves its fallback in force; this shows the accent in use.
        Dim(T("Accent: ", "Акцент: ", "Акцент: ") + ToHex(cAccent));
        Section(T("Background", "Фон", "Тло"));
        cfgBgTheme.Value = GUILayout.SelectionGrid(cfgBgTheme.Value, BgNames(), 7, sChip);
        // Only background index 6 shows a hex field; the grid is seven columns wide.
        if (cfgBgTheme.Value == 6) cfgBgHex.Value = HexField(T("Color", "Цвет", "Колір"), cfgBgHex.Value);
        Section(T("Language", "Язык", "Мова"));
        // The languages are listed in the same order as the three strings passed to T throughout:
        // English, Russian, Ukrainian.
        cfgLang.Value = GUILayout.SelectionGrid(cfgLang.Value, new[] { "English", "Русский", "Українська" }, 3, sChip);
        GUILayout.EndScrollView();
    }
}

}
