/*
 * Draws an in-game IMGUI mod menu for Risk of Rain 2 as a BepInEx plugin and acts on the local
 * player's master, body, inventory, the run, music and spawning. Awake binds the theme and
 * language config, fills the tab delegate table, adds a Harmony postfix to
 * CharacterBody.RecalculateStats and hooks music track picking. Update builds the Entry catalogs
 * once the game's catalogs have content, rescans interactables once a second while the menu is
 * open, and keeps god mode in step with each master's PlayerMods. OnGUI rebuilds colours and
 * styles only when the theme signature changes, draws the toast, and when open draws the window,
 * the selected tab and a custom cursor. Stat changes live in hpMul, dmgMul, the player multipliers
 * and PlayerMods, and take effect through the postfix whenever a body's stats are recalculated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection.Emit;
using BepInEx;
using BepInEx.Configuration;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using HarmonyLib;
using Rewired;

namespace RoR2ModMenu
{
    [BepInPlugin("RoR2ModMenu", "Mod Menu", "1.0.0")]
    public partial class ModMenu : BaseUnityPlugin
   {
        #region plug-in
        /// <summary>
        /// Themes 8 to TLastGradient (10) use the preset pairs gradA/gradB at index theme - 8,
        /// TCustomGradient reads its two ends from hex config, and theme 11, between them, falls to
        /// the custom single-colour branch of UpdateTheme.
        /// </summary>
        const int TLastGradient = 10, TCustomGradient = 12;
        /// <summary>
        /// Static so the static Harmony postfix can reach the live plugin instance.
        /// </summary>
        static ModMenu inst;
        ConfigEntry<int> cfgTheme, cfgBgTheme, cfgLang;
        ConfigEntry<string> cfgAccentHex, cfgGradAHex, cfgGradBHex, cfgBgHex;
        Action[] tabs;
        bool open, catalogsBuilt, showAllBodies;
        /// <summary>
        /// count is the shared amount picked in CountRow and used by the Give and Remove buttons of
        /// ItemsView.
        /// </summary>
        int tab, selPlayer, plSub, tpSub, spawnTeam = 2, count = 1, kickArmedId;
        float kickArmedUntil, nextScan, fps, toastUntil;
        string toast, plMoneyStr = "1000", itemSearch = "", equipSearch = "", plItemSearch = "", plEquipSearch = "", charSearch = "", sceneSearch = "", droneSearch = "", enemySearch = "", musicSearch = "";
        /// <summary>
        /// One scroll position per ListView slot, so every slot number passed to ListView must be
        /// below 18.
        /// </summary>
        readonly Vector2[] scrolls = new Vector2[18];
        /// <summary>
        /// Indexed by the category computed in ApplyStats: 0 player, 1 allies, 2 enemies, 3 bosses.
        /// </summary>
        readonly float[] hpMul = { 1f, 1f, 1f, 1f }, dmgMul = { 1f, 1f, 1f, 1f };
        float speedMul = 1f, atkSpeedMul = 1f, jumpMul = 1f;
        /// <summary>
        /// Rebuilt by RefreshScan and kept sorted nearest first.
        /// </summary>
        readonly List<ScanItem> scan = new List<ScanItem>();
        readonly List<PortalInfo> portals = new List<PortalInfo>();
        TeleporterInteraction tpCache;
        /// <summary>
        /// Null until BuildCatalogs or BuildMusicCatalog fills them; ItemsView and EquipView show a
        /// loading message while their list is null.
        /// </summary>
        List<Entry> items, equips, survivors, allBodies, enemies, drones, scenes, tracks;
        /// <summary>
        /// Keyed by the addressable runtime key string; LoadRef stores whatever the load returned,
        /// null included, so a key is only loaded once.
        /// </summary>
        readonly Dictionary<string, Sprite> refCache = new Dictionary<string, Sprite>();
        /// <summary>
        /// Time each list's lock reasons were last computed, keyed by the list instance itself, so
        /// a new list made by Filter counts as a different key.
        /// </summary>
        readonly Dictionary<List<Entry>, float> lockChecked = new Dictionary<List<Entry>, float>();
        /// <summary>
        /// Per-master overrides created on demand by ModsFor; read every frame by Update for god
        /// mode and on each stat recalculation by ApplyStats.
        /// </summary>
        readonly Dictionary<CharacterMaster, PlayerMods> mods = new Dictionary<CharacterMaster, PlayerMods>();
        /// <summary>
        /// While not null, PickTrack replaces every track the music controller picks.
        /// </summary>
        MusicTrackDef musicOverride;
        /// <summary>
        /// Every texture made by Round, so RebuildStyles can destroy them when the theme changes.
        /// </summary>
        readonly List<Texture2D> texPool = new List<Texture2D>();
        GUISkin skin;
        Texture2D cursor;
        /// <summary>
        /// Hex signature of the last accent, second accent and background that styles were built
        /// from.
        /// </summary>
        string themeSig;
        Color cAccent, cAccent2, cBg, cAccentHover, cPanel, cBtn, cBtnHover, cChip, cChipOn, cChipOnHover, cField, cFieldFocus, cTileInner, cRowA, cRowB;
        /// <summary>
        /// Text colours are fixed and do not follow the theme.
        /// </summary>
        static readonly Color cText = new Color(0.93f, 0.94f, 0.96f), cDim = new Color(0.62f, 0.64f, 0.70f), cOff = new Color(0.42f, 0.43f, 0.47f);
        GUIStyle sWin, sLabel, sDim, sSection, sBtn, sBtnAccent, sBtnOff, sChip, sField, sRowA, sRowB, sTile, sToast, sFps;

        /// <summary>
        /// Null when there is no local user or the user has no master yet, for example outside a
        /// run.
        /// </summary>
        CharacterMaster Master => LocalUserManager.GetFirstLocalUser()?.cachedMaster;
        CharacterBody Body => Master != null ? Master.GetBody() : null;

        void Awake()
        {
            // Set before the patch below so the postfix can reach this instance from its first
            // call.
            inst = this;
            // Out-of-range values are clamped in UpdateTheme, so a stored 15 behaves as 12.
            cfgTheme = Config.Bind("Theme", "Theme", 0, "Accent theme 0-12 (11 custom color, 12 custom gradient)");
            // Custom colour defaults are the hex of the first preset, so switching to a custom
            // theme starts from the default look.
            cfgAccentHex = Config.Bind("Theme", "AccentHex", ToHex(presetAccent[0]), "Custom accent color, RRGGBB");
            cfgGradAHex = Config.Bind("Theme", "GradientAHex", ToHex(gradA[0]), "Custom gradient start, RRGGBB");
            cfgGradBHex = Config.Bind("Theme", "GradientBHex", ToHex(gradB[0]), "Custom gradient end, RRGGBB");
            cfgBgTheme = Config.Bind("Theme", "Background", 0, "Background 0-6 (6 custom)");
            cfgBgHex = Config.Bind("Theme", "BackgroundHex", ToHex(bgPreset[0]), "Custom background, RRGGBB");
            cfgLang = Config.Bind("General", "Language", 0, "0 English, 1 Russian, 2 Ukrainian");
            BindActions();
            // Order must match TabNames, because the selected grid index calls tabs[tab] directly;
            // RefreshScan relies on index 5 being the Teleport tab.
            tabs = new Action[] { TabItems, TabEquipment, TabPlayers, TabCharacter, TabStats, TabTeleport, TabDrones, TabSpawn, TabMusic, TabBinds, TabSettings };
            // The postfix runs after every RecalculateStats call, so the menu's multipliers are
            // applied on top of the stats the game just computed for that body.
            new Harmony("RoR2ModMenu").Patch(AccessTools.Method(typeof(CharacterBody), nameof(CharacterBody.RecalculateStats)), postfix: new HarmonyMethod(typeof(ModMenu), nameof(RecalculateStatsPostfix)));
            MusicController.pickTrackHook += PickTrack;
        }

        void Update()
        {
            // Both builders are called every frame but return at once after they have run.
            BuildCatalogs();
            BuildMusicCatalog();
            // Unscaled time keeps the reading independent of time scale; it is a per-frame value,
            // not an average.
            fps = 1f / Time.unscaledDeltaTime;
            RunBinds();
            // Throttled to one rescan per second, and only while the menu is open.
            if (open && Time.unscaledTime >= nextScan) { nextScan = Time.unscaledTime + 1f; RefreshScan(); }
            // God mode follows PlayerMods.god onto whatever body the player has now, so it lasts across respawns.
            foreach (var kv in mods) { var b = kv.Key != null ? kv.Key.GetBody() : null; if (b != null) b.healthComponent.godMode = kv.Value.god; }
        }

        void OnGUI()
        {
            // Must run before the null check below: when the theme changed, RebuildStyles clears
            // skin and BuildStyles rebuilds it in the same frame.
            UpdateTheme();
            if (skin == null) BuildStyles();
            GUI.skin = skin;
            // The toast is drawn even while the menu is closed, for three seconds after Say.
            if (toast != null && Time.unscaledTime < toastUntil) GUI.Label(new Rect(Screen.width / 2 - 250, 20, 500, 34), toast, sToast);
            if (!open) return;
            // The system cursor is freed but hidden, so the texture drawn at the end of OnGUI is
            // the only pointer shown.
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = false;
            GUILayout.BeginArea(new Rect(60, 60, 920, 680), sWin);
            GUILayout.BeginHorizontal();
            GUILayout.Label(T("Mod menu", "Мод-меню", "Мод-меню"), sSection);
            GUILayout.FlexibleSpace();
            if (sFps == null) sFps = Style(default, cAccent2, 12);
            GUILayout.Label(fps.ToString("0") + " FPS", sFps);
            GUILayout.EndHorizontal();
            // Six chips per row, so the eleven tabs take two rows.
            tab = GUILayout.SelectionGrid(tab, TabNames(), 6, sChip, GUILayout.Height(60));
            GUILayout.Space(6);
            tabs[tab]();
            GUILayout.EndArea();
            if (cursor == null) cursor = MakeCursor();
            var m = Input.mousePosition;
            // Input.mousePosition counts y from the bottom and GUI from the top, hence
            // Screen.height - m.y; the arrow tip is at the texture's top-left corner.
            GUI.DrawTexture(new Rect(m.x, Screen.height - m.y, cursor.width, cursor.height), cursor);
        }

        /// <summary>
        /// Same order as the tabs array built in Awake.
        /// </summary>
        string[] TabNames() => new[] {
            T("Items", "Предметы", "Предмети"), T("Equipment", "Снаряжение", "Спорядження"), T("Players", "Игроки", "Гравці"),
            T("Character", "Персонаж", "Персонаж"), T("Stats", "Статы", "Стати"), T("Teleport", "Телепорт", "Телепорт"),
            T("Drones", "Дроны", "Дрони"), T("Spawn", "Спавн", "Спавн"), T("Music", "Музыка", "Музика"),
            T("Binds", "Клавиши", "Клавіші"), T("Settings", "Настройки", "Налаштування")
        };

        /// <summary>
        /// A default Color has alpha 0, so passing default for bg leaves the style without a
        /// background; without a hover colour, hover reuses the normal background.
        /// </summary>
        GUIStyle Style(Color bg, Color fg, int size = 14, Color hover = default)
        {
            var s = new GUIStyle { fontSize = size, alignment = TextAnchor.MiddleLeft, wordWrap = true };
            if (bg.a > 0f) s.normal.background = Round(bg, 6, 16);
            s.hover.background = hover.a > 0f ? Round(hover, 6, 16) : s.normal.background;
            TextColor(s, fg);
            return s;
        }
        /// <summary>
        /// Reads the theme colours set by UpdateTheme, so it must only run after UpdateTheme has
        /// filled them.
        /// </summary>
        void BuildStyles()
        {
            sWin = Style(cPanel, cText); sLabel = Style(default, cText); sDim = Style(default, cDim, 12); sSection = Style(default, cAccent2, 16);
            sBtn = Style(cBtn, cText, 14, cBtnHover); sBtnAccent = Style(cAccent, Color.white, 14, cAccentHover); sBtnOff = Style(cChip, cOff);
            sChip = Style(cChip, cText, 13, cBtnHover); sChip.onNormal.background = Round(cChipOn, 6, 16); sChip.onHover.background = Round(cChipOnHover, 6, 16);
            sField = Style(cField, cText); sField.focused.background = Round(cFieldFocus, 6, 16);
            sRowA = Style(cRowA, cText); sRowB = Style(cRowB, cText); sTile = Style(cTileInner, cText); sToast = Style(cAccent, Color.white, 15);
            // Only four styles go into the skin; the others are passed explicitly where they are
            // used.
            skin = new GUISkin { label = sLabel, button = sBtn, textField = sField, box = sWin };
        }
        #endregion

        #region helpers
        /// <summary>
        /// Language 1 selects Russian, 2 Ukrainian, and any other value English.
        /// </summary>
        string T(string en, string ru, string uk) => cfgLang.Value == 1 ? ru : cfgLang.Value == 2 ? uk : en;
        void Say(string s) { toast = s; toastUntil = Time.unscaledTime + 3f; Logger.LogInfo(s); }
        void Dim(string s) => GUILayout.Label(s, sDim);
        void Section(string s) { GUILayout.Space(6); GUILayout.Label(s, sSection); }
        bool Btn(string t, params GUILayoutOption[] o) => GUILayout.Button(t, sBtn, o);
        bool BtnA(string t, params GUILayoutOption[] o) => GUILayout.Button(t, sBtnAccent, o);
        bool Sw(bool v, string t) => GUILayout.Toggle(v, t, sChip, GUILayout.Height(28));
        /// <summary>
        /// Returns the new value, which the caller must store; Reset returns def during the frame
        /// it is clicked.
        /// </summary>
        float SliderRowReset(string label, float v, float min, float max, string fmt, float def)
        {
            GUILayout.BeginHorizontal();
            GUILayout.Label(label + " " + v.ToString(fmt), sLabel, GUILayout.Width(190));
            v = GUILayout.HorizontalSlider(v, min, max, GUILayout.Width(420));
            if (Btn(T("Reset", "Сброс", "Скинути"), GUILayout.Width(90))) v = def;
            GUILayout.EndHorizontal();
            return v;
        }
        string SearchField(string s) { GUILayout.BeginHorizontal(); GUILayout.Label(T("Search", "Поиск", "Пошук"), sDim, GUILayout.Width(80)); s = GUILayout.TextField(s, sField, GUILayout.Height(28)); GUILayout.EndHorizontal(); return s; }
        string HexField(string label, string v) { GUILayout.BeginHorizontal(); GUILayout.Label(label + " (RRGGBB)", sDim, GUILayout.Width(160)); v = GUILayout.TextField(v, sField, GUILayout.Width(120), GUILayout.Height(28)); GUILayout.EndHorizontal(); return v; }
        /// <summary>
        /// A blank or whitespace query returns the same list instance, not a copy; otherwise the
        /// trimmed, lower-cased query is matched as a substring of the search key built by Finish,
        /// so "  Goat " searches for "goat".
        /// </summary>
        static List<Entry> Filter(List<Entry> list, string s) { var q = (s ?? "").Trim().ToLowerInvariant(); return q == "" ? list : list.Where(e => e.search.Contains(q)).ToList(); }
        /// <summary>
        /// Header entries get a 30 px row with no background and skip the row callback; row shading
        /// alternates by index in the final list, so it shifts after each header.
        /// </summary>
        void ListView(int slot, List<Entry> list, float rowH, Action<Entry, Rect> row)
        {
            scrolls[slot] = GUILayout.BeginScrollView(scrolls[slot]);
            for (int i = 0; i < list.Count; i++)
            {
                var e = list[i];
                // Reserves layout space inside the scroll view; the returned rect is then used for
                // absolute drawing of the row.
                var r = GUILayoutUtility.GetRect(0f, e.header ? 30f : rowH, GUILayout.ExpandWidth(true));
                // contentColor is restored to white so the header tint does not leak into later
                // rows.
                if (e.header) { GUI.contentColor = e.color; GUI.Label(r, e.name, sSection); GUI.contentColor = Color.white; continue; }
                GUI.Box(r, "", i % 2 == 0 ? sRowA : sRowB);
                row(e, r);
            }
            GUILayout.EndScrollView();
        }
        /// <summary>
        /// The icon is a square of side r.height - 8 and the text starts after it; for a 48 px row
        /// the icon is 40 by 40 at r.x + 8 and the name starts at r.x + 56.
        /// </summary>
        void RowHead(Entry e, Rect r, string sub, bool dim = false, bool noIcon = false)
        {
            float x = r.x + 8f;
            if (!noIcon)
            {
                var ic = new Rect(x, r.y + 4f, r.height - 8f, r.height - 8f);
                GUI.Box(ic, "", sTile);
                // Draws only the sprite's sub-rectangle of a shared texture, using the uv set by
                // SetSprite.
                if (e.tex != null) GUI.DrawTextureWithTexCoords(ic, e.tex, e.uv);
                x += r.height;
            }
            // Dimmed rows use cOff; otherwise the entry's colour when it has one, else white.
            GUI.contentColor = dim ? cOff : e.color.a > 0f ? e.color : Color.white;
            GUI.Label(new Rect(x, r.y + 4f, 420f, 22f), e.name, sLabel);
            GUI.contentColor = Color.white;
            if (!string.IsNullOrEmpty(sub)) GUI.Label(new Rect(x, r.y + 24f, 420f, 20f), sub, sDim);
        }
        static Rect RowBtn(Rect r) => RowBtnAt(r, 0);
        // 0 is the rightmost button, 1 the one left of it.
        static Rect RowBtnAt(Rect r, int i) => new Rect(r.xMax - (i + 1) * 130f, r.y + (r.height - 30f) / 2f, 120f, 30f);
        /// <summary>
        /// Inserts a header whenever the key changes, so the input must already be sorted by that
        /// key or a group gets repeated headers; starting at int.MinValue makes the first entry
        /// always get one.
        /// </summary>
        List<Entry> WithHeaders(List<Entry> list, Func<Entry, int> key, Func<int, string> title)
        {
            var r = new List<Entry>();
            int last = int.MinValue;
            foreach (var e in list)
            {
                int g = key(e);
                // Headers take the current cAccent2 when the list is built.
                if (g != last) { r.Add(new Entry { header = true, name = title(g), color = cAccent2 }); last = g; }
                r.Add(e);
            }
            return r;
        }
        /// <summary>
        /// Clicking a preset chip sets count; a chip showing on returns true every frame and just
        /// sets count to the same value, and a count like 7 leaves every chip off.
        /// </summary>
        void CountRow()
        {
            GUILayout.BeginHorizontal();
            GUILayout.Label(T("Count", "Количество", "Кількість"), sDim, GUILayout.Width(80));
            foreach (var n in new[] { 1, 5, 10, 25 })
                if (GUILayout.Toggle(count == n, n.ToString(), sChip, GUILayout.Width(56), GUILayout.Height(28))) count = n;
            // Text that is not a whole number of at least 1 leaves the count as it was.
            if (int.TryParse(GUILayout.TextField(count.ToString(), sField, GUILayout.Width(80), GUILayout.Height(28)), out var c) && c >= 1) count = c;
            GUILayout.EndHorizontal();
        }
        /// <summary>
        /// The subtitle joins the non-empty parts of cost, contents and distance with three spaces,
        /// for example "$25   &lt;item name&gt;   12 m"; the distance part is always present.
        /// </summary>
        static Entry ScanEntry(ScanItem s, bool colored)
        {
            var e = new Entry { name = s.name, data = s, sub = string.Join("   ", new[] { s.cost, s.content, s.dist.ToString("0") + " m" }.Where(x => x != "")) };
            if (colored) e.color = s.color;
            return e;
        }
        /// <summary>
        /// An invalid index or missing pickup def leaves the item as it was, so its group stays at
        /// -1.
        /// </summary>
        static void FillContent(ScanItem it, PickupIndex pi)
        {
            var pd = pi.isValid ? PickupCatalog.GetPickupDef(pi) : null;
            if (pd == null) return;
            it.content = Language.GetString(pd.nameToken);
            it.color = pd.baseColor;
            it.group = TierGroup(pd.itemTier);
        }
        /// <summary>
        /// Minutes and zero-padded seconds from the whole-second length: 185.7 becomes 185 and then
        /// "3:05"; zero or negative length gives an empty string.
        /// </summary>
        static string TrackLength(MusicTrackDef d) => d.length > 0f ? (int)d.length / 60 + ":" + ((int)d.length % 60).ToString("00") : "";
        /// <summary>
        /// Falls back to the master object's name when there is no network user.
        /// </summary>
        static string PlayerName(PlayerCharacterMasterController p) => p.networkUser != null ? p.networkUser.userName : p.master.name;
        /// <summary>
        /// First access creates neutral mods (multipliers 1, additive bonuses 0) and stores them,
        /// so merely asking registers the master.
        /// </summary>
        PlayerMods ModsFor(CharacterMaster m) { if (!mods.TryGetValue(m, out var pm)) mods[m] = pm = new PlayerMods(); return pm; }
        /// <summary>
        /// Only the prefab's expansion requirement is checked here, as no survivor def is passed.
        /// </summary>
        string ExpansionLock(Entry e) => LockReason(e.prefab, null);
        /// <summary>
        /// search is passed by ref so the caller's field keeps the typed text across frames; slot
        /// chooses the scroll position.
        /// </summary>
        void ItemsView(Inventory inv, ref string search, int slot)
        {
            if (items == null || inv == null) { Dim(T("Catalog is loading...", "Каталог загружается...", "Каталог завантажується...")); return; }
            search = SearchField(search);
            CountRow();
            // Indexed by TierGroup's 0 to 6, so these titles must stay in that order.
            string[] tiers = { T("Common (white)", "Обычные (белые)", "Звичайні (білі)"), T("Uncommon (green)", "Необычные (зелёные)", "Незвичайні (зелені)"),
                T("Legendary (red)", "Легендарные (красные)", "Легендарні (червоні)"), T("Boss (yellow)", "Босс (жёлтые)", "Бос (жовті)"),
                T("Lunar (blue)", "Лунные (синие)", "Місячні (сині)"), T("Void (purple)", "Пустота (фиолетовые)", "Порожнеча (фіолетові)"), T("Other", "Прочие", "Інші") };
            ListView(slot, WithHeaders(Filter(items, search), e => e.group, g => tiers[g]), 48f, (e, r) =>
            {
                var d = (ItemDef)e.data;
                // The owned count is read each frame for every visible row.
                int have = inv.GetItemCount(d.itemIndex);
                RowHead(e, r, T("Owned: ", "Есть: ", "Є: ") + have);
                if (GUI.Button(RowBtnAt(r, 1), T("Give", "Дать", "Дати"), sBtnAccent)) { inv.GiveItem(d.itemIndex, count); Say(T("Given: ", "Выдано: ", "Видано: ") + e.name + " x" + count); }
                // Removes no further than zero.
                if (GUI.Button(RowBtnAt(r, 0), T("Remove", "Убрать", "Прибрати"), sBtn)) inv.RemoveItem(d.itemIndex, Math.Min(count, have));
            });
        }
        /// <summary>
        /// The equipped mark compares each row's def by reference with the def for the current
        /// equipment index.
        /// </summary>
        void EquipView(Inventory inv, ref string search, int slot)
        {
            if (equips == null || inv == null) { Dim(T("Catalog is loading...", "Каталог загружается...", "Каталог завантажується...")); return; }
            var cur = EquipmentCatalog.GetEquipmentDef(inv.currentEquipmentIndex);
            Dim(T("Current: ", "Сейчас: ", "Зараз: ") + (cur != null ? Language.GetString(cur.nameToken) : T("none", "нет", "немає")));
            search = SearchField(search);
            // Indexed by the 0, 1, 2 groups set in BuildEquipment.
            string[] groups = { T("Equipment", "Снаряжение", "Спорядження"), T("Lunar equipment", "Лунное снаряжение", "Місячне спорядження"), T("Boss and other", "Боссы и прочее", "Боси та інше") };
            ListView(slot, WithHeaders(Filter(equips, search), e => e.group, g => groups[g]), 48f, (e, r) =>
            {
                var d = (EquipmentDef)e.data;
                RowHead(e, r, d == cur ? T("equipped", "надето", "вдягнено") : "");
                // Replaces whatever is in the current equipment slot.
                if (GUI.Button(RowBtn(r), T("Set", "Выбрать", "Обрати"), sBtnAccent)) { inv.SetEquipmentIndex(d.equipmentIndex); Say(T("Equipment: ", "Снаряжение: ", "Спорядження: ") + e.name); }
            });
        }
        #endregion

        #region scanning
        /// <summary>
        /// Rebuilds the list from scratch each time; distances are measured from the body's core,
        /// or from the world origin when there is no body.
        /// </summary>
        void RefreshScan()
        {
            scan.Clear();
            var body = Body;
            var me = body != null ? body.corePosition : Vector3.zero;
            foreach (var p in InstanceTracker.GetInstancesList<PurchaseInteraction>())
            {
                if (p == null) continue;
                // Used-up interactables are skipped, as are those with no display name below.
                if (!p.available) continue;
                // kind 0 marks a purchase interaction, 1 a pickup lying on the ground.
                var it = new ScanItem { go = p.gameObject, kind = 0 };
                it.name = p.GetDisplayName();
                if (string.IsNullOrEmpty(it.name)) continue;
                it.pos = p.transform.position;
                // Money costs show as "$" and the amount; other cost types show the amount
                // followed by the cost type's enum name; zero cost shows nothing.
                it.cost = p.cost > 0 ? (p.costType == CostTypeIndex.Money ? "$" + p.cost : p.cost + " " + p.costType) : "";
                var chest = p.GetComponent<ChestBehavior>();
                if (chest != null) FillContent(it, chest.dropPickup);
                var shop = p.GetComponent<ShopTerminalBehavior>();
                // If an object has both a chest and a shop terminal, the shop's pickup overwrites
                // the chest's.
                if (shop != null) FillContent(it, shop.CurrentPickupIndex());
                it.dist = Vector3.Distance(me, it.pos);
                scan.Add(it);
            }
            foreach (var g in InstanceTracker.GetInstancesList<GenericPickupController>())
            {
                if (g == null) continue;
                if (!g.pickupIndex.isValid) continue;
                var pd = PickupCatalog.GetPickupDef(g.pickupIndex);
                if (pd == null) continue;
                var it = new ScanItem { go = g.gameObject, kind = 1 };
                it.name = Language.GetString(pd.nameToken);
                it.color = pd.baseColor;
                it.pos = g.transform.position;
                it.dist = Vector3.Distance(me, it.pos);
                FillContent(it, g.pickupIndex);
                scan.Add(it);
            }
            // Nearest first.
            scan.Sort((a, b) => a.dist.CompareTo(b.dist));
            // Re-read every scan so a teleporter from an earlier stage is not kept.
            tpCache = FindTeleporterNow();
            // Portals are only refreshed while the Teleport tab (index 5) is open.
            if (open && tab == 5) RefreshPortals(me);
        }
        #endregion

        #region catalogs
        /// <summary>
        /// Turns the sprite's pixel rect in its texture into normalised uv: a 64 by 64 rect at
        /// (128, 0) in a 512 by 512 texture gives (0.25, 0, 0.125, 0.125). A null sprite or texture
        /// leaves the entry unchanged.
        /// </summary>
        static void SetSprite(Entry e, Sprite s)
        {
            if (s == null || s.texture == null) return;
            var tex = s.texture;
            var r = s.textureRect;
            e.tex = tex;
            e.uv = new Rect(r.x / tex.width, r.y / tex.height, r.width / tex.width, r.height / tex.height);
        }
        /// <summary>
        /// Returns null for a missing or invalid key; an already loaded handle gives its asset,
        /// otherwise the load blocks until complete through WaitForCompletion. An exception is
        /// logged and not cached, so that key is tried again next time.
        /// </summary>
        Sprite LoadRef(UnityEngine.AddressableAssets.AssetReferenceT<Sprite> r)
        {
            if (r == null) return null;
            try
            {
                if (!r.RuntimeKeyIsValid()) return null;
                var key = r.RuntimeKey.ToString();
                if (refCache.TryGetValue(key, out var s)) return s;
                if (r.IsValid()) s = r.Asset as Sprite;
                else s = r.LoadAssetAsync().WaitForCompletion();
                refCache[key] = s;
                return s;
            }
            catch (Exception ex) { Logger.LogWarning("icon load failed: " + ex.Message); return null; }
        }
        /// <summary>
        /// Preference order: pickup texture with full uv, pickup sprite, the def's own sprite,
        /// pickup addressable, own addressable; each later source is only tried while no texture
        /// has been set.
        /// </summary>
        void SetPickupIcon(Entry e, PickupDef pd, Sprite own, UnityEngine.AddressableAssets.AssetReferenceT<Sprite> ownRef)
        {
            if (pd != null && pd.iconTexture != null) { e.tex = pd.iconTexture; e.uv = new Rect(0, 0, 1, 1); return; }
            if (pd != null) SetSprite(e, pd.iconSprite);
            if (e.tex == null) SetSprite(e, own);
            if (e.tex == null && pd != null) SetSprite(e, LoadRef(pd.iconSpriteReference));
            if (e.tex == null) SetSprite(e, LoadRef(ownRef));
        }
        /// <summary>
        /// Any tier whose enum name contains "Void" goes to group 5 before the switch; Tier1 gives
        /// 0, Tier3 gives 2, Boss 3, and unlisted tiers 6, the "Other" title in ItemsView.
        /// </summary>
        static int TierGroup(ItemTier t)
        {
            string n = t.ToString();
            if (n.IndexOf("Void", StringComparison.Ordinal) >= 0) return 5;
            switch (t)
            {
                case ItemTier.Tier1: return 0;
                case ItemTier.Tier2: return 1;
                case ItemTier.Tier3: return 2;
                case ItemTier.Lunar: return 4;
                case ItemTier.Boss: return 3;
                default: return 6;
            }
        }
        /// <summary>
        /// Waits until the item and equipment catalogs have content, then runs once; the flag is
        /// set before building so a failing builder is not retried each frame.
        /// </summary>
        void BuildCatalogs()
        {
            if (catalogsBuilt) return;
            if (ItemCatalog.itemCount <= 0 || EquipmentCatalog.equipmentCount <= 0) return;
            catalogsBuilt = true;
            items = Safe(BuildItems);
            equips = Safe(BuildEquipment);
            survivors = Safe(BuildSurvivors);
            allBodies = Safe(BuildAllBodies);
            enemies = Safe(BuildEnemies);
            drones = Safe(BuildDrones);
            scenes = Safe(BuildScenes);
        }
        /// <summary>
        /// Tried every frame while tracks is null; once Safe returns a list, even an empty one
        /// after an error, it stops.
        /// </summary>
        void BuildMusicCatalog()
        {
            if (tracks == null && MusicTrackCatalog.musicTrackCount > 0) tracks = Safe(BuildTracks);
        }
        /// <summary>
        /// An exception is logged and replaced with an empty list, so one failing catalog leaves
        /// the others usable.
        /// </summary>
        List<Entry> Safe(Func<List<Entry>> f)
        {
            try { return f(); }
            catch (Exception e) { Logger.LogError(e); return new List<Entry>(); }
        }
        /// <summary>
        /// Search matches either the shown name or the internal name, in lower case.
        /// </summary>
        static void Finish(Entry e, string internalName)
        {
            e.search = (e.name + " " + internalName).ToLowerInvariant();
        }
        List<Entry> BuildItems()
        {
            var list = new List<Entry>();
            foreach (var d in ItemCatalog.allItemDefs)
            {
                // Skips hidden items and items without a name token.
                if (d == null || d.hidden || string.IsNullOrEmpty(d.nameToken)) continue;
                var e = new Entry();
                e.name = Language.GetString(d.nameToken);
                e.color = ColorCatalog.GetColor(d.colorIndex);
                e.group = TierGroup(d.tier);
                e.data = d;
                SetPickupIcon(e, PickupCatalog.GetPickupDef(PickupCatalog.FindPickupIndex(d.itemIndex)),
                    d.pickupIconSprite, d.pickupIconSpriteReference);
                Finish(e, d.name);
                list.Add(e);
            }
            Logger.LogInfo("Items: " + list.Count + ", with icon: " + list.Count(x => x.tex != null));
            // Sorted by group then name, which WithHeaders needs to emit one header per tier.
            return list.OrderBy(x => x.group).ThenBy(x => x.name).ToList();
        }
        List<Entry> BuildEquipment()
        {
            var list = new List<Entry>();
            foreach (var idx in EquipmentCatalog.allEquipment)
            {
                var d = EquipmentCatalog.GetEquipmentDef(idx);
                if (d == null || string.IsNullOrEmpty(d.nameToken)) continue;
                // Keeps only equipment that can drop, is lunar, or is boss equipment.
                if (!d.canDrop && !d.isLunar && !d.isBoss) continue;
                var e = new Entry();
                e.name = Language.GetString(d.nameToken);
                e.color = ColorCatalog.GetColor(d.colorIndex);
                // Lunar wins over everything, so lunar boss equipment goes to 1; droppable
                // non-boss gives 0, the rest 2.
                e.group = d.isLunar ? 1 : (d.canDrop && !d.isBoss ? 0 : 2);
                e.data = d;
                SetPickupIcon(e, PickupCatalog.GetPickupDef(PickupCatalog.FindPickupIndex(idx)),
                    d.pickupIconSprite, d.pickupIconSpriteReference);
                Finish(e, d.name);
                list.Add(e);
            }
            Logger.LogInfo("Equipment: " + list.Count + ", with icon: " + list.Count(x => x.tex != null));
            return list.OrderBy(x => x.group).ThenBy(x => x.name).ToList();
        }
        /// <summary>
        /// The body's portrait is used whole, with the default full uv.
        /// </summary>
        Entry BodyEntry(GameObject prefab)
        {
            var body = prefab.GetComponent<CharacterBody>();
            var e = new Entry();
            e.prefab = prefab;
            e.name = body != null ? body.GetDisplayName() : prefab.name;
            if (body != null && body.portraitIcon != null) e.tex = body.portraitIcon;
            Finish(e, prefab.name);
            return e;
        }
        // SurvivorCatalog already covers DLC bodies
        List<Entry> BuildSurvivors()
        {
            var list = new List<Entry>();
            foreach (var sd in SurvivorCatalog.allSurvivorDefs)
            {
                if (sd == null || sd.hidden || sd.bodyPrefab == null) continue;
                // The name is replaced by the survivor's display token and Finish runs again so
                // the search key uses that name.
                var e = BodyEntry(sd.bodyPrefab);
                e.name = Language.GetString(sd.displayNameToken);
                Finish(e, sd.bodyPrefab.name);
                e.data = sd;
                e.group = (int)(sd.desiredSortPosition * 100f); // the game's own list order
                list.Add(e);
            }
            return list.OrderBy(x => x.group).ToList();
        }
        List<Entry> BuildAllBodies()
        {
            var list = new List<Entry>();
            // Every registered body prefab, with no filtering beyond null.
            foreach (var c in BodyCatalog.allBodyPrefabBodyBodyComponents)
            {
                if (c == null) continue;
                list.Add(BodyEntry(c.gameObject));
            }
            return list.OrderBy(x => x.name).ToList();
        }
        List<Entry> BuildEnemies()
        {
            var list = new List<Entry>();
            foreach (var m in MasterCatalog.allAiMasters)
            {
                if (m == null || m.bodyPrefab == null) continue;
                var e = BodyEntry(m.bodyPrefab);
                // The master prefab replaces the body prefab so Summon receives a master, while
                // name and icon still come from the body.
                e.prefab = m.gameObject;
                e.sub = m.name;
                Finish(e, m.name);
                list.Add(e);
            }
            return list.OrderBy(x => x.name).ToList();
        }
        List<Entry> BuildDrones()
        {
            var list = new List<Entry>();
            foreach (var d in DroneCatalog.allDroneDefs)
            {
                if (d == null || d.masterPrefab == null) continue;
                var e = new Entry();
                e.name = Language.GetString(d.nameToken);
                e.color = ColorCatalog.GetColor(d.color);
                e.prefab = d.masterPrefab;
                e.data = d;
                // Tier1 drones go to 0, Tier2 to 1, Tier3 to 2, any other tier to 3.
                e.group = d.tier == ItemTier.Tier1 ? 0 : d.tier == ItemTier.Tier2 ? 1 : d.tier == ItemTier.Tier3 ? 2 : 3;
                if (d.iconTexture != null) e.tex = d.iconTexture;
                // Sprite and then addressable icon are fallbacks, tried only while no texture is
                // set.
                if (e.tex == null) SetSprite(e, d.GetIcon());
                if (e.tex == null) SetSprite(e, LoadRef(d.GetIconReference()));
                Finish(e, d.masterPrefab.name);
                list.Add(e);
            }
            return list.OrderBy(x => x.group).ThenBy(x => x.name).ToList();
        }
        List<Entry> BuildTracks()
        {
            var list = new List<Entry>();
            // Walks indices 0 to count - 1 and skips those with no def.
            for (int i = 0; i < MusicTrackCatalog.musicTrackCount; i++)
            {
                var d = MusicTrackCatalog.GetMusicTrackDef((MusicTrackIndex)i);
                if (d == null) continue;
                var e = new Entry();
                e.name = d.cachedName;
                // Newlines are flattened so the subtitle stays on one line; the search key is name
                // plus this comment text.
                e.sub = string.IsNullOrEmpty(d.comment) ? "" : d.comment.Replace("\n", " ");
                e.extra = TrackLength(d);
                e.data = d;
                Finish(e, e.sub);
                list.Add(e);
            }
            return list.OrderBy(x => x.name).ToList();
        }
        /// <summary>
        /// Called through MusicController.pickTrackHook; without an override the game's choice
        /// stands.
        /// </summary>
        void PickTrack(MusicController mc, ref MusicTrackDef def)
        {
            if (musicOverride != null) def = musicOverride;
        }
        /// <summary>
        /// Only sets the override; it takes effect when the music controller next picks a track.
        /// </summary>
        void PlayTrack(Entry e)
        {
            musicOverride = (MusicTrackDef)e.data;
            Say(T("Music: ", "Музыка: ", "Музика: ") + e.name);
        }
        void ResetMusic()
        {
            musicOverride = null;
            Say(T("Music reset to the stage default", "Музыка сброшена на стандартную для локации", "Музику скинуто на стандартну для локації"));
        }
        // null = loadable
        string LockReason(GameObject prefab, SurvivorDef sd)
        {
            try
            {
                // Survivor checks come first: ownership of the entitlement, then whether its
                // expansion is enabled in the current run; outside a run only ownership can lock
                // it.
                if (sd != null)
                {
                    if (!sd.CheckLocalUserHasRequiredEntitlement())
                        return T("DLC not owned", "DLC не куплено", "DLC не придбано");
                    var needed = sd.GetRequiredExpansion();
                    if (needed != null && Run.instance != null && !Run.instance.IsExpansionEnabled(needed))
                        return T("DLC disabled in this run", "DLC выключено в этом забеге", "DLC вимкнено в цьому забігу");
                }
                // The prefab's expansion requirement only locks while a run exists; any exception
                // is logged and the entry is treated as loadable.
                var req = prefab != null ? prefab.GetComponent<RoR2.ExpansionManagement.ExpansionRequirementComponent>() : null;
                if (req != null && req.requiredExpansion != null && Run.instance != null
                    && !Run.instance.IsExpansionEnabled(req.requiredExpansion))
                    return T("DLC disabled in this run", "DLC выключено в этом забеге", "DLC вимкнено в цьому забігу");
            }
            catch (Exception e) { Logger.LogWarning("LockReason: " + e.Message); }
            return null;
        }
        /// <summary>
        /// Recomputes at most once per second for each list instance.
        /// </summary>
        void RefreshLocks(List<Entry> list)
        {
            if (list == null) return;
            if (lockChecked.TryGetValue(list, out var t) && Time.unscaledTime < t + 1f) return;
            lockChecked[list] = Time.unscaledTime;
            foreach (var e in list) e.lockWhy = LockReason(e.prefab, e.data as SurvivorDef);
        }
        List<Entry> BuildScenes()
        {
            var list = new List<Entry>();
            foreach (var s in SceneCatalog.allSceneDefs)
            {
                // Offline scenes and scenes without a name token are skipped.
                if (s == null || s.isOfflineScene || string.IsNullOrEmpty(s.nameToken)) continue;
                string t = s.sceneType.ToString();
                // Only scenes whose type name is Stage or Intermission are kept.
                if (t != "Stage" && t != "Intermission") continue;
                var e = new Entry();
                e.name = Language.GetString(s.nameToken);
                e.sub = s.cachedName;
                e.data = s;
                if (s.previewTexture != null) e.tex = s.previewTexture;
                Finish(e, s.cachedName);
                list.Add(e);
            }
            return list.OrderBy(x => x.name).ToList();
        }
        #endregion

        #region theme
        /// <summary>
        /// UpdateTheme reads this table only for themes 0 to 6; theme 7 computes its colours from
        /// time.
        /// </summary>
        static readonly Color[] presetAccent = {
            new Color(1.00f, 0.27f, 0.45f), // 0 Default
            new Color(0.95f, 0.26f, 0.21f), // 1 Crimson
            new Color(0.18f, 0.80f, 0.44f), // 2 Emerald
            new Color(0.61f, 0.35f, 0.90f), // 3 Violet
            new Color(1.00f, 0.72f, 0.25f), // 4 Amber
            new Color(0.96f, 0.36f, 0.62f), // 5 Rose
            new Color(0.62f, 0.64f, 0.70f), // 6 Mono
            new Color(1f, 0f, 0f)                                       // 7 rainbow - cycles itself
        };
        // theme 8 sunset  orange -> violet
        // theme 9 ocean    blue -> teal
        // theme 10 neon    magenta -> cyan
        static readonly Color[] gradA = { new Color(1f, 0.45f, 0.20f), new Color(0.25f, 0.45f, 1f),  new Color(0.95f, 0.15f, 0.85f) };
        /// <summary>
        /// Paired with gradA by index: theme 9 uses gradA[1] and gradB[1].
        /// </summary>
        static readonly Color[] gradB = { new Color(0.55f, 0.30f, 0.90f), new Color(0.10f, 0.85f, 0.85f), new Color(0.10f, 0.9f, 1f) };

        // background themes. Every surface colour is derived from the chosen one, so a theme
        // never mixes shades that do not belong together.
        static readonly Color[] bgPreset = {
            new Color(0.045f, 0.047f, 0.072f),
            new Color(0.05f, 0.05f, 0.05f),
            new Color(0.105f, 0.115f, 0.13f),
            new Color(0.045f, 0.062f, 0.10f),
            new Color(0.045f, 0.09f, 0.075f),
            new Color(0.10f, 0.04f, 0.07f)
        };

        string[] ThemeNames() => new[] {
            T("Default", "Стандартная", "Стандартна"),
            T("Crimson", "Багровая", "Багряна"),
            T("Emerald", "Изумрудная", "Смарагдова"),
            T("Violet", "Фиолетовая", "Фіолетова"),
            T("Amber", "Янтарная", "Бурштинова"),
            T("Rose", "Розовая", "Рожева"),
            T("Mono", "Монохром", "Монохром"),
            T("Rainbow", "Радуга", "Веселка"),
            T("Sunset", "Закат", "Захід сонця"),
            T("Ocean", "Океан", "Океан"),
            T("Neon", "Неон", "Неон"),
            T("Custom color", "Свой цвет", "Свій колір"),
            T("Custom gradient", "Свой градиент", "Свій градієнт")
        };
        /// <summary>
        /// Seven names: indices 0 to 5 are bgPreset and 6 reads the custom hex.
        /// </summary>
        string[] BgNames() => new[] { T("Midnight", "Полночь", "Північ"), T("Black", "Чёрный", "Чорний"), T("Graphite", "Графит", "Графіт"), T("Navy", "Тёмно-синий", "Темно-синій"), T("Forest", "Лесной", "Лісовий"), T("Wine", "Винный", "Винний"), T("Custom", "Свой", "Свій") };

        // colours travel as 6-hex strings so the settings GUI can edit them and show the current hex
        static string ToHex(Color c) => ((int)(Mathf.Clamp01(c.r) * 255)).ToString("X2") + ((int)(Mathf.Clamp01(c.g) * 255)).ToString("X2") + ((int)(Mathf.Clamp01(c.b) * 255)).ToString("X2");
        /// <summary>
        /// Needs exactly six hex digits with no prefix; "FF8000" gives (1, about 0.502, 0), and
        /// anything Convert cannot parse returns the fallback.
        /// </summary>
        static Color FromHex(string hex, Color fallback)
        {
            if (string.IsNullOrEmpty(hex) || hex.Length != 6) return fallback;
            try
            {
                return new Color(Convert.ToInt32(hex.Substring(0, 2), 16) / 255f, Convert.ToInt32(hex.Substring(2, 2), 16) / 255f, Convert.ToInt32(hex.Substring(4, 2), 16) / 255f);
            }
            catch (Exception) { return fallback; }
        }

        /// <summary>
        /// Adds d to each channel with clamping and forces alpha to 1; a negative d darkens.
        /// </summary>
        static Color Lift(Color c, float d) => new Color(Mathf.Clamp01(c.r + d), Mathf.Clamp01(c.g + d), Mathf.Clamp01(c.b + d), 1f);
        static string Key(Color c) => ToHex(c);

        /// <summary>
        /// Runs every OnGUI; hue and blend are quantised so the signature changes only a few times
        /// a second and textures are not rebuilt every frame.
        /// </summary>
        void UpdateTheme()
        {
            float t = Time.unscaledTime;
            // Clamped to 0..12 so a bad config value cannot index outside the tables.
            int ti = Mathf.Clamp(cfgTheme.Value, 0, TCustomGradient);
            Color baseAcc, baseAcc2;
            if (ti <= 6)
            {
                baseAcc = presetAccent[ti];
                baseAcc2 = Color.Lerp(baseAcc, Color.white, 0.30f);
            }
            else if (ti == 7)
            {
                // Hue cycles every 12.5 s (0.08 per second) in 90 steps, so it changes about every
                // 0.14 s; at t = 5 s the hue is 0.4.
                float h = Mathf.Round(Mathf.Repeat(t * 0.08f, 1f) * 90f) / 90f;
                baseAcc = Color.HSVToRGB(h, 0.65f, 1f);
                // The second accent runs 0.14 of the hue circle ahead of the first.
                baseAcc2 = Color.HSVToRGB(Mathf.Repeat(h + 0.14f, 1f), 0.65f, 1f);
            }
            else if (ti <= TLastGradient || ti == TCustomGradient)
            {
                Color a = ti == TCustomGradient ? FromHex(cfgGradAHex.Value, gradA[0]) : gradA[ti - 8];
                Color b = ti == TCustomGradient ? FromHex(cfgGradBHex.Value, gradB[0]) : gradB[ti - 8];
                // PingPong sweeps 0 to 1 and back every 8 s in 60 steps, and accent2 gets the
                // mirror blend below.
                float k = Mathf.Round(Mathf.PingPong(t * 0.25f, 1f) * 60f) / 60f;
                baseAcc = Color.Lerp(a, b, k);
                baseAcc2 = Color.Lerp(b, a, k);
            }
            else
            {
                // Only theme 11 reaches here: the custom accent hex, falling back to the default
                // accent.
                baseAcc = FromHex(cfgAccentHex.Value, presetAccent[0]);
                baseAcc2 = Color.Lerp(baseAcc, Color.white, 0.30f);
            }

            int bi = Mathf.Clamp(cfgBgTheme.Value, 0, 6);
            // Background 6 reads the custom hex; others use bgPreset.
            Color bg = bi == 6 ? FromHex(cfgBgHex.Value, bgPreset[0]) : bgPreset[bi];
            string sig = Key(baseAcc) + Key(baseAcc2) + Key(bg);
            // Same signature means same colours, so the existing textures and styles are kept.
            if (sig == themeSig) return;
            themeSig = sig;

            cAccent = baseAcc;
            cAccent2 = baseAcc2;
            cBg = bg;
            cAccentHover = Color.Lerp(baseAcc, Color.white, 0.25f);
            // Every surface is the background lifted by a fixed step; with Midnight (0.045, 0.047,
            // 0.072) a button at +0.105 becomes (0.15, 0.152, 0.177).
            cPanel = Lift(bg, 0.030f);
            cBtn = Lift(bg, 0.105f);
            cBtnHover = Lift(bg, 0.18f);
            cChip = Lift(bg, 0.065f);
            cChipOn = Lift(bg, 0.19f);
            cChipOnHover = Lift(bg, 0.25f);
            cField = Lift(bg, -0.02f);
            cFieldFocus = Lift(bg, 0.015f);
            cTileInner = Lift(bg, -0.015f);
            cRowA = Lift(bg, 0.055f);
            cRowB = Lift(bg, 0.075f);
			
            // Clearing the skin makes OnGUI call BuildStyles with the new colours.
            RebuildStyles();
        }

        void RebuildStyles()
        {
            // Destroys all rounded textures of the old theme; the styles that used them are
            // dropped with the skin.
            foreach (var t in texPool) if (t != null) UnityEngine.Object.Destroy(t);
            texPool.Clear();
            skin = null;
            sFps = null; // re-defined on the next draw
        }

        #endregion

        #region art
        /// <summary>
        /// Even-odd ray cast: each edge that straddles the horizontal line at y and crosses it
        /// right of x flips the result.
        /// </summary>
        static bool InPoly(Vector2[] p, float x, float y)
        {
            bool inside = false;
            for (int i = 0, j = p.Length - 1; i < p.Length; j = i++)
                if (((p[i].y > y) != (p[j].y > y)) && (x < (p[j].x - p[i].x) * (y - p[i].y) / (p[j].y - p[i].y) + p[i].x)) inside = !inside;
            return inside;
        }
        /// <summary>
        /// Builds a 28 by 28 arrow: a pixel is white if its centre lies in the polygon, black if
        /// any point 1.3 px away in the eight directions does, giving a thin outline, else
        /// transparent.
        /// </summary>
        static Texture2D MakeCursor()
        {
            var arrow = new Vector2[]
            {
                new Vector2(2f, 2f), new Vector2(2f, 21f), new Vector2(7f, 17f), new Vector2(11f, 25f),
                new Vector2(15f, 23f), new Vector2(11f, 15.5f), new Vector2(17.5f, 15.5f)
            };
            const int n = 28;
            var t = new Texture2D(n, n, TextureFormat.RGBA32, false);
            // Hidden from the hierarchy and not saved or unloaded as unused.
            t.hideFlags = HideFlags.HideAndDontSave;
            t.filterMode = FilterMode.Bilinear;
            t.wrapMode = TextureWrapMode.Clamp;
            for (int row = 0; row < n; row++)
            {
                for (int x = 0; x < n; x++)
                {
                    float px = x + 0.5f, py = row + 0.5f;
                    bool fill = InPoly(arrow, px, py);
                    bool border = false;
                    if (!fill)
                        for (int dy = -1; dy <= 1 && !border; dy++)
                            for (int dx = -1; dx <= 1; dx++)
                                if (InPoly(arrow, px + dx * 1.3f, py + dy * 1.3f)) { border = true; break; }
                    Color col = fill ? Color.white : border ? Color.black : new Color(0f, 0f, 0f, 0f);
                    // The polygon is laid out with y growing downward, and texture rows start at
                    // the bottom, so rows are written flipped.
                    t.SetPixel(x, n - 1 - row, col);
                }
            }
            t.Apply();
            return t;
        }
        /// <summary>
        /// Alpha is c.a times the share of nine subsamples inside a rounded square; with size 16
        /// and radius 6 the corner pixel (0, 0) has every subsample more than 6 from the corner
        /// centre, so it is fully transparent.
        /// </summary>
        Texture2D Round(Color c, int radius, int size)
        {
            var t = new Texture2D(size, size, TextureFormat.RGBA32, false);
            t.hideFlags = HideFlags.HideAndDontSave;
            t.filterMode = FilterMode.Bilinear;
            t.wrapMode = TextureWrapMode.Clamp;
            float r2 = radius * radius;
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    float cov = 0f;
                    for (int sy = 0; sy < 3; sy++)
                        for (int sx = 0; sx < 3; sx++)
                        {
                            float px = x + (sx + 0.5f) / 3f, py = y + (sy + 0.5f) / 3f;
                            // Distance outside the inner square on each axis, zero inside it.
                            float dx = Mathf.Max(Mathf.Max(radius - px, px - (size - radius)), 0f);
                            float dy = Mathf.Max(Mathf.Max(radius - py, py - (size - radius)), 0f);
                            if (dx * dx + dy * dy <= r2) cov += 1f / 9f;
                        }
                    t.SetPixel(x, y, new Color(c.r, c.g, c.b, c.a * cov));
                }
            }
            t.Apply();
            // Pooled so RebuildStyles can destroy it on the next theme change.
            texPool.Add(t);
            return t;
        }

        static void TextColor(GUIStyle s, Color c)
        {
            // All eight states get the colour so hover, focus and on states never fall back to
            // another text colour.
            s.normal.textColor = c; s.hover.textColor = c; s.active.textColor = c; s.focused.textColor = c;
            s.onNormal.textColor = c; s.onHover.textColor = c; s.onActive.textColor = c; s.onFocused.textColor = c;
        }
        #endregion

        #region actions
        /// <summary>
        /// Heals a full fraction of health; no body means nothing happens.
        /// </summary>
        void HealPlayer(CharacterMaster m) { var b = m != null ? m.GetBody() : null; if (b == null) return; b.healthComponent.HealFraction(1f); Say(T("Healed", "Вылечен", "Вилікувано")); }
        // Only a player without a living body gets one, next to you.
        void RevivePlayer(CharacterMaster m) { if (m.GetBody() != null) return; m.Respawn(Body != null ? Body.corePosition + Vector3.up : Vector3.zero, Quaternion.identity); Say(T("Revived", "Воскрешён", "Воскрешено")); }
        /// <summary>
        /// Only a player with a body can be killed.
        /// </summary>
        void KillPlayer(CharacterMaster m) { var b = m.GetBody(); if (b == null) return; b.healthComponent.Suicide(); Say(T("Killed", "Убит", "Вбито")); }
        void ClearInventory(Inventory inv)
        {
            // Removes each item by its current count, then clears the equipment slot.
            foreach (var d in ItemCatalog.allItemDefs) inv.RemoveItem(d.itemIndex, inv.GetItemCount(d.itemIndex));
            inv.SetEquipmentIndex(EquipmentIndex.None);
            Say(T("Inventory cleared", "Инвентарь очищен", "Інвентар очищено"));
        }
        /// <summary>
        /// The name is read before disconnecting so the toast can show it.
        /// </summary>
        void KickPlayer(PlayerCharacterMasterController p) { var n = PlayerName(p); p.networkUser.connectionToClient.Disconnect(); Say(T("Kicked: ", "Кикнут: ", "Кікнуто: ") + n); }
        /// <summary>
        /// No-op without a local body.
        /// </summary>
        void TeleportMe(Vector3 pos, string what) { var b = Body; if (b == null) return; TeleportHelper.TeleportBody(b, pos); Say(T("Teleported: ", "Телепорт: ", "Телепорт: ") + what); }
        // The master keeps its inventory and money; only the body is replaced, where the old one stood.
        void SwitchCharacter(Entry e)
        {
            var m = Master;
            if (m == null) return;
            var b = m.GetBody();
            m.bodyPrefab = e.prefab;
            if (b != null) m.Respawn(b.transform.position, Quaternion.identity);
            Say(T("Playing as ", "Играете за ", "Граєте за ") + e.name);
        }
        /// <summary>
        /// Uses the teleporter cached by RefreshScan and looks it up again only when that is null.
        /// </summary>
        TeleporterInteraction FindTeleporter() { if (tpCache == null) tpCache = FindTeleporterNow(); return tpCache; }
        static TeleporterInteraction FindTeleporterNow() => TeleporterInteraction.instance;
        /// <summary>
        /// Lands two units above the teleporter.
        /// </summary>
        void TeleportToTeleporter() { var t = FindTeleporter(); if (t != null) TeleportMe(t.transform.position + Vector3.up * 2f, T("teleporter", "телепортер", "телепорт")); }
        void RefreshPortals(Vector3 me)
        {
            portals.Clear();
            foreach (var x in InstanceTracker.GetInstancesList<SceneExitController>())
                if (x != null) portals.Add(new PortalInfo { go = x.gameObject, name = x.destinationScene != null ? Language.GetString(x.destinationScene.nameToken) : x.name, dist = Vector3.Distance(me, x.transform.position) });
            portals.Sort((a, b) => a.dist.CompareTo(b.dist));
        }
        void TeleportToPortal(PortalInfo p) { if (p.go != null) TeleportMe(p.go.transform.position + Vector3.up, p.name); }
        /// <summary>
        /// Ends the current stage and moves the run to the chosen scene; does nothing outside a
        /// run.
        /// </summary>
        void GoToStage(Entry e) { if (Run.instance == null) return; Run.instance.AdvanceStage((SceneDef)e.data); Say(T("Stage: ", "Локация: ", "Локація: ") + e.name); }
        // Spawns at the aim ray's hit, else 10 m ahead; with follow, you lead them.
        void Summon(GameObject prefab, TeamIndex team, bool follow, int n, string name)
        {
            var me = Body;
            if (me == null || prefab == null) return;
            var ib = me.inputBank;
            // The ray reaches up to 1000 units before falling back to 10 units along the aim.
            var pos = Physics.Raycast(ib.aimOrigin, ib.aimDirection, out var hit, 1000f) ? hit.point : ib.aimOrigin + ib.aimDirection * 10f;
            for (int i = 0; i < n; i++)
                new MasterSummon { masterPrefab = prefab, position = pos, rotation = Quaternion.identity, teamIndexOverride = team, summonerBodyObject = follow ? me.gameObject : null }.Perform();
            Say(T("Spawned: ", "Создано: ", "Створено: ") + name + " x" + n);
        }
        /// <summary>
        /// Forces every body to recalculate, which runs the postfix and applies changed multipliers
        /// at once.
        /// </summary>
        void ApplyAll() { foreach (var b in CharacterBody.readOnlyInstancesList) b.RecalculateStats(); }
        /// <summary>
        /// Harmony passes the patched body as __instance; the static method forwards it to the live
        /// instance.
        /// </summary>
        static void RecalculateStatsPostfix(CharacterBody __instance) { if (inst != null) inst.ApplyStats(__instance); }
        void ApplyStats(CharacterBody b)
        {
            // Categories in CatNames order: 0 Player, 1 Allies, 2 Enemies, 3 Bosses.
            int c = b.isPlayerControlled ? 0 : b.teamComponent.teamIndex == TeamIndex.Player ? 1 : b.isBoss ? 3 : 2;
            // Category multipliers apply first and per-master ones stack on top: hpMul[0] = 2 and
            // pm.hp = 1.5 give three times the computed max health.
            b.maxHealth *= hpMul[c];
            b.damage *= dmgMul[c];
            // Speed, attack speed and jump multipliers apply only to the player category.
            if (c == 0) { b.moveSpeed *= speedMul; b.attackSpeed *= atkSpeedMul; b.jumpPower *= jumpMul; }
            // Masters without an entry in mods get only the category multipliers.
            if (b.master == null || !mods.TryGetValue(b.master, out var pm)) return;
            b.maxHealth *= pm.hp; b.damage *= pm.dmg; b.moveSpeed *= pm.spd; b.attackSpeed *= pm.atk; b.jumpPower *= pm.jump;
            // Armor and crit chance are added, while the crit multiplier is multiplied.
            b.armor += pm.armor; b.crit += pm.critChance; b.critMultiplier *= pm.critDmg;
        }
        #endregion
    }

    /// <summary>
    /// One row of any list; header entries use only name, colour and the header flag.
    /// </summary>
    internal class Entry
    {
        /// <summary>
        /// lockWhy null means the entry can be used, as returned by LockReason.
        /// </summary>
        public string name, sub = "", extra = "", search = "", lockWhy;
        public Color color;
        public int group;
        public object data;
        public GameObject prefab;
        public Texture tex;
        /// <summary>
        /// Full texture by default; SetSprite narrows it to an atlas region.
        /// </summary>
        public Rect uv = new Rect(0, 0, 1, 1);
        public bool header;
    }
    /// <summary>
    /// group stays -1 until FillContent finds a pickup.
    /// </summary>
    internal class ScanItem { public GameObject go; public int kind, group = -1; public string name, cost = "", content = ""; public Vector3 pos; public float dist; public Color color; }
    internal class PortalInfo { public GameObject go; public string name; public float dist; }
    /// <summary>
    /// Defaults are neutral: multipliers 1 and additive bonuses 0.
    /// </summary>
    internal class PlayerMods { public float hp = 1f, dmg = 1f, spd = 1f, atk = 1f, jump = 1f, armor, critChance, critDmg = 1f; public bool god; }
}
