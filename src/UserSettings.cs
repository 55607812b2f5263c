/*
 * Keeps document-formatting settings in static fields that every caller shares, and stores them
 * under one HKEY_CURRENT_USER registry key. Each getter first calls EnsureLoaded, so the first
 * read loads every value from the registry through LoadFromRegistry, and later reads use the
 * cached fields. Setters change only memory, while the Save*, TryApplyMargins and mode methods
 * write through to the registry. A mode check (IsCompactMode) decides which of two header/footer
 * text sets the Active* properties and SaveTextSet use, and whether the margin and border getters
 * return the stored values or fixed ones. Values that the loader reads back are range-checked and
 * fall back to defaults, but values passed to setters and save methods are stored as given.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Globalization;
using System.Text.RegularExpressions;

namespace DocumentFormatting
{
    /// <summary>
    /// All state is static, so there is one copy per process. No member takes a lock, and the
    /// isLoaded check is not synchronized.
    /// </summary>
    public static class UserSettings
    {
        private const string SettingsKeyPath = "Software\\DALNELOR_TheThucVanBan\\Settings";

        // 1 mm = 2.83465 points
        public const float PointsPerMillimetre = 2.83465f;

        // Margin defaults (cm)
        public const float DefaultTopMargin = 2f;
        /// <summary>
        /// Each DefaultXMargin constant is also the lower bound, and each DefaultXMarginMax the
        /// upper bound, that ValidateMargins checks and that LoadFromRegistry uses through
        /// ParseCentimetres. Both bounds are inclusive, so the top margin range is 2 to 2.5 cm.
        /// </summary>
        public const float DefaultTopMarginMax = 2.5f;
        public const float DefaultBottomMargin = 2f;
        public const float DefaultBottomMarginMax = 2.5f;
        public const float DefaultLeftMargin = 3f;
        public const float DefaultLeftMarginMax = 3.5f;
        public const float DefaultRightMargin = 1.5f;
        public const float DefaultRightMarginMax = 2f;

        public const float DefaultHeaderMargin = 2f;
        public const float DefaultFooterMargin = 2f;
        public const float DefaultGutter = 3f;
        public const float DefaultGutterMax = 2f;
        public const float DefaultSpacing = 2f;
        public const float DefaultSpacingMax = 2f;
        public const float DefaultIndent = 3f;
        public const float DefaultIndentMax = 1.5f;

        /// <summary>
        /// Stays false until LoadFromRegistry reaches its finally block. TryApplyMargins also sets
        /// it to true. EnsureLoaded reloads whenever it is false.
        /// </summary>
        private static bool isLoaded = false;

        /// <summary>
        /// These hold centimetres. The public getters return fixed values instead while in compact
        /// mode, so these fields matter only outside it. The right margin starts at 2, not at
        /// DefaultRightMargin.
        /// </summary>
        private static float topMargin = 2f;
        private static float bottomMargin = 2f;
        private static float leftMargin = 3f;
        private static float rightMargin = 2f;
        private static bool printBorders = true;
        /// <summary>
        /// LoadFromRegistry sets CheckMode.a only when the stored value converts to 1. Any other
        /// stored number leaves CheckMode.A.
        /// </summary>
        private static CheckMode currentMode = CheckMode.A;
        private static bool showRuler = true;
        /// <summary>
        /// On load, a stored zoom is taken only within 0 to 100 and a stored scale only within 8 to
        /// 30. Otherwise these initial values remain.
        /// </summary>
        private static int zoomPercent = 0;
        private static float fontScale = 13f;

        /// <summary>
        /// These are raw delimited lists. GetHeaderKeywords and GetFooterKeywords split them on
        /// each call.
        /// </summary>
        private static string headerKeywords = DocumentStrings.LocalizedStrings.tM();
        private static string footerKeywords = DocumentStrings.LocalizedStrings.A();
        private static bool keywordsEnabled = true;

        /// <summary>
        /// This is the text set the Active* properties use when not in compact mode. SaveHeaderSet
        /// writes it to the registry under both current and older value names.
        /// </summary>
        private static string headerLeft = DocumentStrings.LocalizedStrings.aQZ();
        private static string headerCenter = DocumentStrings.LocalizedStrings.fm();
        private static string headerRight = DocumentStrings.LocalizedStrings.tD();
        private static string footerLeft = DocumentStrings.LocalizedStrings.td();
        private static string footerCenter = DocumentStrings.LocalizedStrings.tc();
        private static string footerRight = DocumentStrings.LocalizedStrings.BI();
        private static string textFont = DocumentStrings.LocalizedStrings.tF();
        private static string titleFont = DocumentStrings.LocalizedStrings.aQK();

        /// <summary>
        /// This is the text set the Active* properties use in compact mode. LoadFromRegistry reads
        /// each of these from a single value name, with no second-name fallback.
        /// </summary>
        private static string printHeaderLeft = DocumentStrings.LocalizedStrings.aQr();
        private static string printHeaderCenter = DocumentStrings.LocalizedStrings.tg();
        private static string printHeaderRight = DocumentStrings.LocalizedStrings.tH();
        private static string printFooterLeft = DocumentStrings.LocalizedStrings.th();
        private static string printFooterCenter = DocumentStrings.LocalizedStrings.tc();
        private static string printFooterRight = DocumentStrings.LocalizedStrings.tI();
        private static string printTextFont = DocumentStrings.LocalizedStrings.tF();
        private static string printReplacePattern = DocumentStrings.LocalizedStrings.aRQ();

        /// <summary>
        /// These starting sizes are the same numbers used as fallbacks in LoadFromRegistry's getFnt
        /// calls and as the arguments in ResetFontSizes and ResetTableFontSizes. The three places
        /// agree only if they are edited together.
        /// </summary>
        private static float fontSizeTitle = 12f;
        private static float fontSizeSubtitle = 13f;
        private static float fontSizeHeading1 = 12f;
        private static float fontSizeHeading2 = 12f;
        private static float fontSizeHeading3 = 13f;
        private static float fontSizeHeading4 = 13f;
        private static float fontSizeHeading5 = 12f;
        private static float fontSizeHeading6 = 14f;
        private static float fontSizeBody = 12f;
        private static float fontSizeCaption = 11f;
        private static float fontSizeQuote = 14f;
        private static float fontSizeCode = 14f;
        private static float fontSizeList = 14f;
        private static float fontSizeFootnote = 14f;
        private static float fontSizeTable = 15f;
        private static float fontSizeTableHeader = 14f;
        private static float fontSizeTableCell = 14f;
        private static float fontSizeSidebar = 14f;
        private static float fontSizeLink = 14f;
        private static float fontSizeLabel = 12f;
        private static float fontSizeMenu = 14f;
        private static float fontSizeToolbar = 14f;
        private static float fontSizeStatus = 12f;
        private static float fontSizeDialog = 14f;
        private static float fontSizeTooltip = 14f;

        /// <summary>
        /// Each getter loads first, but the paired setter does not. A setter called before any read
        /// is therefore overwritten by the first load whenever the registry holds that value. For
        /// example, HeaderLeft("x") followed by HeaderLeft() returns the stored text, not "x".
        /// </summary>
        public static string HeaderLeft()
        {
            EnsureLoaded();
            return headerLeft;
        }
        /// <summary>
        /// This changes memory only. SaveHeaderSet or SaveTextSet is needed to persist it.
        /// </summary>
        public static void HeaderLeft(string value) { headerLeft = value; }

        public static string HeaderCenter()
        {
            EnsureLoaded();
            return headerCenter;
        }
        public static void HeaderCenter(string value) { headerCenter = value; }

        public static string HeaderRight()
        {
            EnsureLoaded();
            return headerRight;
        }
        public static void HeaderRight(string value) { headerRight = value; }

        public static string FooterLeft()
        {
            EnsureLoaded();
            return footerLeft;
        }
        public static void FooterLeft(string value) { footerLeft = value; }

        public static string FooterCenter()
        {
            EnsureLoaded();
            return footerCenter;
        }
        public static void FooterCenter(string value) { footerCenter = value; }

        public static string FooterRight()
        {
            EnsureLoaded();
            return footerRight;
        }
        public static void FooterRight(string value) { footerRight = value; }

        public static string TextFont()
        {
            EnsureLoaded();
            return textFont;
        }
        public static void TextFont(string value) { textFont = value; }

        public static string TitleFont()
        {
            EnsureLoaded();
            return titleFont;
        }
        public static void TitleFont(string value) { titleFont = value; }

        public static string PrintHeaderLeft()
        {
            EnsureLoaded();
            return printHeaderLeft;
        }
        public static void PrintHeaderLeft(string value) { printHeaderLeft = value; }

        public static string PrintHeaderCenter()
        {
            EnsureLoaded();
            return printHeaderCenter;
        }
        public static void PrintHeaderCenter(string value) { printHeaderCenter = value; }

        /// <summary>
        /// When the value begins with the P() string, ignoring case, its first three characters are
        /// replaced by the Dc() string. The result is written back to the field, so the cached
        /// value itself is rewritten.
        /// </summary>
        public static string PrintHeaderRight()
        {
            EnsureLoaded();
            if (printHeaderRight != null && printHeaderRight.StartsWith(DocumentStrings.LocalizedStrings.P(), StringComparison.OrdinalIgnoreCase))
            {
                printHeaderRight = DocumentStrings.LocalizedStrings.Dc() + printHeaderRight.Substring(3);
            }
            return printHeaderRight;
        }
        /// <summary>
        /// This applies the same prefix rewrite as the getter at the moment the value is set. Null,
        /// or a value without the prefix, is stored unchanged.
        /// </summary>
        public static void PrintHeaderRight(string value)
        {
            if (value != null && value.StartsWith(DocumentStrings.LocalizedStrings.P(), StringComparison.OrdinalIgnoreCase))
            {
                printHeaderRight = DocumentStrings.LocalizedStrings.Dc() + value.Substring(3);
            }
            else
            {
                printHeaderRight = value;
            }
        }

        /// <summary>
        /// The size setters accept any float. The 6 to 36 range applies only when a size is read
        /// back from the registry, so an out-of-range size set here lasts only until the next load.
        /// </summary>
        public static float FontSizeTitle()
        {
            EnsureLoaded();
            return fontSizeTitle;
        }
        public static void FontSizeTitle(float value) { fontSizeTitle = value; }

        public static float FontSizeSubtitle()
        {
            EnsureLoaded();
            return fontSizeSubtitle;
        }
        public static void FontSizeSubtitle(float value) { fontSizeSubtitle = value; }

        public static float FontSizeHeading1()
        {
            EnsureLoaded();
            return fontSizeHeading1;
        }
        public static void FontSizeHeading1(float value) { fontSizeHeading1 = value; }

        public static float FontSizeHeading2()
        {
            EnsureLoaded();
            return fontSizeHeading2;
        }
        public static void FontSizeHeading2(float value) { fontSizeHeading2 = value; }

        public static float FontSizeHeading3()
        {
            EnsureLoaded();
            return fontSizeHeading3;
        }
        public static void FontSizeHeading3(float value) { fontSizeHeading3 = value; }

        public static float FontSizeHeading4()
        {
            EnsureLoaded();
            return fontSizeHeading4;
        }
        public static void FontSizeHeading4(float value) { fontSizeHeading4 = value; }

        public static float FontSizeHeading5()
        {
            EnsureLoaded();
            return fontSizeHeading5;
        }
        public static void FontSizeHeading5(float value) { fontSizeHeading5 = value; }

        public static float FontSizeHeading6()
        {
            EnsureLoaded();
            return fontSizeHeading6;
        }
        public static void FontSizeHeading6(float value) { fontSizeHeading6 = value; }

        public static float FontSizeBody()
        {
            EnsureLoaded();
            return fontSizeBody;
        }
        public static void FontSizeBody(float value) { fontSizeBody = value; }

        public static float FontSizeCaption()
        {
            EnsureLoaded();
            return fontSizeCaption;
        }
        public static void FontSizeCaption(float value) { fontSizeCaption = value; }

        public static float FontSizeQuote()
        {
            EnsureLoaded();
            return fontSizeQuote;
        }
        public static void FontSizeQuote(float value) { fontSizeQuote = value; }

        public static float FontSizeCode()
        {
            EnsureLoaded();
            return fontSizeCode;
        }
        public static void FontSizeCode(float value) { fontSizeCode = value; }

        public static float FontSizeList()
        {
            EnsureLoaded();
            return fontSizeList;
        }
        public static void FontSizeList(float value) { fontSizeList = value; }

        public static float FontSizeFootnote()
        {
            EnsureLoaded();
            return fontSizeFootnote;
        }
        public static void FontSizeFootnote(float value) { fontSizeFootnote = value; }

        public static float FontSizeTable()
        {
            EnsureLoaded();
            return fontSizeTable;
        }
        public static void FontSizeTable(float value) { fontSizeTable = value; }

        public static float FontSizeTableHeader()
        {
            EnsureLoaded();
            return fontSizeTableHeader;
        }
        public static void FontSizeTableHeader(float value) { fontSizeTableHeader = value; }

        public static float FontSizeTableCell()
        {
            EnsureLoaded();
            return fontSizeTableCell;
        }
        public static void FontSizeTableCell(float value) { fontSizeTableCell = value; }

        public static float FontSizeSidebar()
        {
            EnsureLoaded();
            return fontSizeSidebar;
        }
        public static void FontSizeSidebar(float value) { fontSizeSidebar = value; }

        public static float FontSizeLink()
        {
            EnsureLoaded();
            return fontSizeLink;
        }
        public static void FontSizeLink(float value) { fontSizeLink = value; }

        public static float FontSizeLabel()
        {
            EnsureLoaded();
            return fontSizeLabel;
        }
        public static void FontSizeLabel(float value) { fontSizeLabel = value; }

        public static float FontSizeMenu()
        {
            EnsureLoaded();
            return fontSizeMenu;
        }
        public static void FontSizeMenu(float value) { fontSizeMenu = value; }

        public static float FontSizeToolbar()
        {
            EnsureLoaded();
            return fontSizeToolbar;
        }
        public static void FontSizeToolbar(float value) { fontSizeToolbar = value; }

        public static float FontSizeStatus()
        {
            EnsureLoaded();
            return fontSizeStatus;
        }
        public static void FontSizeStatus(float value) { fontSizeStatus = value; }

        public static float FontSizeDialog()
        {
            EnsureLoaded();
            return fontSizeDialog;
        }
        public static void FontSizeDialog(float value) { fontSizeDialog = value; }

        public static float FontSizeTooltip()
        {
            EnsureLoaded();
            return fontSizeTooltip;
        }
        public static void FontSizeTooltip(float value) { fontSizeTooltip = value; }

        /// <summary>
        /// These aliases go through the public getter and setter methods, so reading one still
        /// triggers the first registry load.
        /// </summary>
        public static float DialogFontSizeAlias() { return FontSizeDialog(); }
        public static void DialogFontSizeAlias(float value) { FontSizeDialog(value); }

        public static float TooltipFontSizeAlias() { return FontSizeTooltip(); }
        public static void TooltipFontSizeAlias(float value) { FontSizeTooltip(value); }

        public static float ToolbarFontSizeAlias() { return FontSizeToolbar(); }
        public static void ToolbarFontSizeAlias(float value) { FontSizeToolbar(value); }

        public static float StatusFontSizeAlias() { return FontSizeStatus(); }
        public static void StatusFontSizeAlias(float value) { FontSizeStatus(value); }

        /// <summary>
        /// Unlike PrintHeaderRight, these print footer accessors store and return values with no
        /// prefix rewrite.
        /// </summary>
        public static string PrintFooterLeft()
        {
            EnsureLoaded();
            return printFooterLeft;
        }
        public static void PrintFooterLeft(string value) { printFooterLeft = value; }

        public static string PrintFooterCenter()
        {
            EnsureLoaded();
            return printFooterCenter;
        }
        public static void PrintFooterCenter(string value) { printFooterCenter = value; }

        public static string PrintFooterRight()
        {
            EnsureLoaded();
            return printFooterRight;
        }
        public static void PrintFooterRight(string value) { printFooterRight = value; }

        public static string PrintTextFont()
        {
            EnsureLoaded();
            return printTextFont;
        }
        public static void PrintTextFont(string value) { printTextFont = value; }

        /// <summary>
        /// The rewrite runs only for a non-empty value that contains the Rg() string. It replaces
        /// matches of the hc() regex with hD(), and the result is stored back into the field. Later
        /// reads repeat the Replace only while the stored result still contains Rg().
        /// </summary>
        public static string PrintReplacePattern()
        {
            EnsureLoaded();
            if (!string.IsNullOrEmpty(printReplacePattern) && printReplacePattern.Contains(DocumentStrings.LocalizedStrings.Rg()))
            {
                printReplacePattern = Regex.Replace(printReplacePattern, DocumentStrings.LocalizedStrings.hc(), DocumentStrings.LocalizedStrings.hD());
            }
            return printReplacePattern;
        }
        /// <summary>
        /// The setter runs the same regex replacement for any non-empty value, without the Rg()
        /// check the getter uses. Null and empty values are stored as given.
        /// </summary>
        public static void PrintReplacePattern(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                printReplacePattern = Regex.Replace(value, DocumentStrings.LocalizedStrings.hc(), DocumentStrings.LocalizedStrings.hD());
            }
            else
            {
                printReplacePattern = value;
            }
        }

        /// <summary>
        /// Both get and set call IsCompactMode, which goes through CurrentMode() and EnsureLoaded.
        /// Even the setter therefore triggers the first registry load before it chooses a field.
        /// The setter does not persist anything.
        /// </summary>
        public static string ActiveHeaderLeft
        {
            get
            {
                EnsureLoaded();
                return IsCompactMode() ? printHeaderLeft : headerLeft;
            }
            set
            {
                if (IsCompactMode()) printHeaderLeft = value;
                else headerLeft = value;
            }
        }

        public static string ActiveHeaderCenter
        {
            get
            {
                EnsureLoaded();
                return IsCompactMode() ? printHeaderCenter : headerCenter;
            }
            set
            {
                if (IsCompactMode()) printHeaderCenter = value;
                else headerCenter = value;
            }
        }

        public static string ActiveHeaderRight
        {
            get
            {
                EnsureLoaded();
                // This reads the field directly, so the prefix rewrite done in PrintHeaderRight()
                // is not applied on this path.
                return IsCompactMode() ? printHeaderRight : headerRight;
            }
            set
            {
                if (IsCompactMode()) printHeaderRight = value;
                else headerRight = value;
            }
        }

        public static string ActiveFooterLeft
        {
            get
            {
                EnsureLoaded();
                return IsCompactMode() ? printFooterLeft : footerLeft;
            }
            set
            {
                if (IsCompactMode()) printFooterLeft = value;
                else footerLeft = value;
            }
        }

        public static string ActiveFooterCenter
        {
            get
            {
                EnsureLoaded();
                return IsCompactMode() ? printFooterCenter : footerCenter;
            }
            set
            {
                if (IsCompactMode()) printFooterCenter = value;
                else footerCenter = value;
            }
        }

        public static string ActiveFooterRight
        {
            get
            {
                EnsureLoaded();
                return IsCompactMode() ? printFooterRight : footerRight;
            }
            set
            {
                if (IsCompactMode()) printFooterRight = value;
                else footerRight = value;
            }
        }

        public static string ActiveTextFont
        {
            get
            {
                EnsureLoaded();
                return IsCompactMode() ? printTextFont : textFont;
            }
            set
            {
                if (IsCompactMode()) printTextFont = value;
                else textFont = value;
            }
        }

        /// <summary>
        /// Outside compact mode this reads and writes titleFont. This is the same pairing
        /// SaveTextSet uses for its last argument. In compact mode it returns the field without the
        /// Rg() rewrite done in PrintReplacePattern().
        /// </summary>
        public static string ActiveReplacePattern
        {
            get
            {
                EnsureLoaded();
                return IsCompactMode() ? printReplacePattern : titleFont;
            }
            set
            {
                if (IsCompactMode()) printReplacePattern = value;
                else titleFont = value;
            }
        }

        /// <summary>
        /// The setter does no range check. SaveFontScale persists the value, but the loader accepts
        /// only 8 to 30 on the next load.
        /// </summary>
        public static float FontScale()
        {
            EnsureLoaded();
            return fontScale;
        }
        public static void FontScale(float value) { fontScale = value; }

        public static bool ShowRuler()
        {
            EnsureLoaded();
            return showRuler;
        }
        public static void ShowRuler(bool value) { showRuler = value; }

        /// <summary>
        /// Out-of-range values set here stay in memory and are written by SaveZoomSettings. On the
        /// next load, anything outside 0 to 100 is ignored.
        /// </summary>
        public static int ZoomPercent()
        {
            EnsureLoaded();
            return zoomPercent;
        }
        public static void ZoomPercent(int value) { zoomPercent = value; }

        public static CheckMode CurrentMode()
        {
            EnsureLoaded();
            return currentMode;
        }
        /// <summary>
        /// Unlike the other setters, this writes the new mode to the registry at once through
        /// SaveMode. It does not load first.
        /// </summary>
        public static void CurrentMode(CheckMode value)
        {
            currentMode = value;
            SaveMode(value);
        }

        /// <summary>
        /// This single check drives the margin overrides, PrintBorders, every Active* property and
        /// SaveTextSet. Because it calls CurrentMode(), any of these also triggers the first load.
        /// </summary>
        public static bool IsCompactMode() { return CurrentMode() == CheckMode.a; }

        /// <summary>
        /// This returns the aqH() string in compact mode and the aqg() string in every other mode.
        /// The mode read also loads settings if needed.
        /// </summary>
        public static string GetDefaultText()
        {
            return CurrentMode() != CheckMode.a ? DocumentStrings.LocalizedStrings.aqg() : DocumentStrings.LocalizedStrings.aqH();
        }

        /// <summary>
        /// In compact mode each margin getter returns a fixed value equal to its DefaultXMargin
        /// constant (2, 2, 3 and 1.5 cm), whatever is cached. The setters store centimetres without
        /// validation.
        /// </summary>
        public static float TopMargin()
        {
            EnsureLoaded();
            return IsCompactMode() ? 2f : topMargin;
        }
        public static void TopMargin(float value) { topMargin = value; }

        public static float BottomMargin()
        {
            EnsureLoaded();
            return IsCompactMode() ? 2f : bottomMargin;
        }
        public static void BottomMargin(float value) { bottomMargin = value; }

        public static float LeftMargin()
        {
            EnsureLoaded();
            return IsCompactMode() ? 3f : leftMargin;
        }
        public static void LeftMargin(float value) { leftMargin = value; }

        public static float RightMargin()
        {
            EnsureLoaded();
            return IsCompactMode() ? 1.5f : rightMargin;
        }
        public static void RightMargin(float value) { rightMargin = value; }

        /// <summary>
        /// In compact mode this getter always reads false. The setter changes memory only, until
        /// TryApplyMargins or ApplyMargins writes it.
        /// </summary>
        public static bool PrintBorders
        {
            get
            {
                EnsureLoaded();
                return IsCompactMode() ? false : printBorders;
            }
            set { printBorders = value; }
        }

        // Margins in millimetres
        // Multiplying by 10 converts the centimetre margin into millimetres; in compact mode
        // this uses the fixed margin.
        public static float TopMarginTenths() { return TopMargin() * 10f; }
        public static float BottomMarginTenths() { return BottomMargin() * 10f; }
        public static float LeftMarginTenths() { return LeftMargin() * 10f; }
        public static float RightMarginTenths() { return RightMargin() * 10f; }

        // Margins in points
        public static float TopMarginPoints
        {
            // For example, a 2 cm top margin gives 20 mm, and 20 × 2.83465 gives 56.693 points. A
            // 2.5 cm margin gives 25 mm, or 70.86625 points. In compact mode the right margin is
            // 1.5 cm, giving 15 mm and 42.51975 points.
            get { return TopMarginTenths() * PointsPerMillimetre; }
        }
        public static float BottomMarginPoints
        {
            get { return BottomMarginTenths() * PointsPerMillimetre; }
        }
        public static float LeftMarginPoints
        {
            get { return LeftMarginTenths() * PointsPerMillimetre; }
        }
        public static float RightMarginPoints
        {
            get { return RightMarginTenths() * PointsPerMillimetre; }
        }

        /// <summary>
        /// With forceReload set, the cache is dropped and reloaded. Values absent from the registry
        /// keep their current in-memory values rather than returning to field defaults. The
        /// exceptions are the margins, all font sizes and printHeaderRight, which LoadFromRegistry
        /// reassigns whenever the key exists.
        /// </summary>
        public static void EnsureLoaded(bool forceReload = false)
        {
            if (!isLoaded || forceReload)
            {
                isLoaded = false;
                LoadFromRegistry();
            }
        }

        /// <summary>
        /// This behaves the same as EnsureLoaded(true).
        /// </summary>
        public static void ResetLoaded()
        {
            isLoaded = false;
            LoadFromRegistry();
        }

        /// <summary>
        /// The key is opened read-only, and a missing key leaves every field as it is. An exception
        /// from any step, such as Convert.ToInt32 on text that is not a number, is swallowed by the
        /// outer catch. Fields after that point then keep their earlier values, but the load still
        /// counts as done.
        /// </summary>
        public static void LoadFromRegistry()
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(DocumentStrings.LocalizedStrings.aqh()))
                {
                    if (key != null)
                    {
                        // Margin values are stored in cm
                        string topRaw = key.GetValue(DocumentStrings.LocalizedStrings.aqI()) as string;
                        string bottomRaw = key.GetValue(DocumentStrings.LocalizedStrings.aqi()) as string;
                        string leftRaw = key.GetValue(DocumentStrings.LocalizedStrings.aqJ()) as string;
                        string rightRaw = key.GetValue(DocumentStrings.LocalizedStrings.aqj()) as string;
                        object enf = key.GetValue(DocumentStrings.LocalizedStrings.aqK());

                        // The arguments are the raw text, the minimum, the maximum and the
                        // fallback. For the top margin, "2.3" gives 2.3, while "3", null or "abc"
                        // give 2.
                        Func<string, float, float, float, float> clampCm = ParseCentimetres;
                        topMargin = clampCm(topRaw, DefaultTopMargin, DefaultTopMarginMax, DefaultTopMargin);
                        bottomMargin = clampCm(bottomRaw, DefaultBottomMargin, DefaultBottomMarginMax, DefaultBottomMargin);
                        leftMargin = clampCm(leftRaw, DefaultLeftMargin, DefaultLeftMarginMax, DefaultLeftMargin);
                        // An unreadable or out-of-range right margin falls back to 2 cm, not to
                        // DefaultRightMargin (1.5 cm), to match the field initialiser and
                        // ApplyDefaultMargins.
                        rightMargin = clampCm(rightRaw, DefaultRightMargin, DefaultRightMarginMax, 2f);

                        // Any nonzero integer turns borders on. A value that cannot be converted
                        // throws and ends the rest of the load through the outer catch.
                        if (enf != null)
                        {
                            printBorders = !(Convert.ToInt32(enf) == 0);
                        }
                        // Active mode
                        object pv = key.GetValue(DocumentStrings.LocalizedStrings.aqk());
                        if (pv != null)
                        {
                            // This inner try keeps an unconvertible mode value from aborting the
                            // remaining reads, and resets the mode instead.
                            try
                            {
                                int pin = Convert.ToInt32(pv);
                                currentMode = (pin == 1) ? CheckMode.a : CheckMode.A;
                            }
                            catch
                            {
                                currentMode = CheckMode.A;
                            }
                        }
                        object cbv = key.GetValue(DocumentStrings.LocalizedStrings.aqL());
                        if (cbv != null)
                        {
                            showRuler = !(Convert.ToInt32(cbv) == 0);
                        }
                        object ptv = key.GetValue(DocumentStrings.LocalizedStrings.aql());
                        // Parsing the ToString text accepts both DWord and string values. For
                        // example, a stored 150 is ignored and zoomPercent keeps its current
                        // value.
                        if (ptv != null && int.TryParse(ptv.ToString(), out int t))
                        {
                            if (t >= 0 && t <= 100) zoomPercent = t;
                        }
                        object hfv = key.GetValue(DocumentStrings.LocalizedStrings.aqM());
                        // The text is parsed with the invariant culture and no thousands
                        // separator. "12.5" is accepted, but "12,5" fails and leaves fontScale
                        // unchanged, unlike the margin parser, which turns commas into points.
                        if (hfv != null && float.TryParse(hfv.ToString(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float hf))
                        {
                            if (hf >= 8f && hf <= 30f) fontScale = hf;
                        }

                        // The current value name is tried first and the older name second. Only a
                        // missing (null) value falls through, so an empty string stored under the
                        // current name wins over the older one.
                        object hdr1 = key.GetValue(DocumentStrings.LocalizedStrings.aqm()) ?? key.GetValue(DocumentStrings.LocalizedStrings.aqN());
                        if (hdr1 != null) headerLeft = hdr1.ToString();

                        object hdr2 = key.GetValue(DocumentStrings.LocalizedStrings.aqn()) ?? key.GetValue(DocumentStrings.LocalizedStrings.aqO());
                        if (hdr2 != null) headerCenter = hdr2.ToString();

                        object ftr3 = key.GetValue(DocumentStrings.LocalizedStrings.aqo()) ?? key.GetValue(DocumentStrings.LocalizedStrings.aqP());
                        if (ftr3 != null) headerRight = ftr3.ToString();

                        object ftr4 = key.GetValue(DocumentStrings.LocalizedStrings.aqp()) ?? key.GetValue(DocumentStrings.LocalizedStrings.aqQ());
                        if (ftr4 != null) footerLeft = ftr4.ToString();

                        object fn = key.GetValue(DocumentStrings.LocalizedStrings.aqq()) ?? key.GetValue(DocumentStrings.LocalizedStrings.aqR());
                        if (fn != null) footerCenter = fn.ToString();

                        object ff = key.GetValue(DocumentStrings.LocalizedStrings.aqr()) ?? key.GetValue(DocumentStrings.LocalizedStrings.aqS());
                        if (ff != null) footerRight = ff.ToString();

                        object ft = key.GetValue(DocumentStrings.LocalizedStrings.aqs()) ?? key.GetValue(DocumentStrings.LocalizedStrings.aqT());
                        if (ft != null)
                        {
                            string tempStr = ft.ToString();
                            // A stored font equal to the tE() string, or empty, becomes the tF()
                            // string, which is the same value the field starts with.
                            if (tempStr == DocumentStrings.LocalizedStrings.tE() || string.IsNullOrEmpty(tempStr)) tempStr = DocumentStrings.LocalizedStrings.tF();
                            textFont = tempStr;
                        }

                        object af = key.GetValue(DocumentStrings.LocalizedStrings.aqt()) ?? key.GetValue(DocumentStrings.LocalizedStrings.aqU());
                        if (af != null) titleFont = af.ToString();

                        object ch1 = key.GetValue(DocumentStrings.LocalizedStrings.aqu());
                        if (ch1 != null)
                            printHeaderLeft = ch1.ToString();

                        object ch2 = key.GetValue(DocumentStrings.LocalizedStrings.aqV());
                        if (ch2 != null)
                            printHeaderCenter = ch2.ToString();

                        object ch3 = key.GetValue(DocumentStrings.LocalizedStrings.aqv());
                        // This is the same three-character prefix rewrite used by the
                        // PrintHeaderRight accessors. Unlike the other print fields, a missing
                        // value here resets the field to the tH() string instead of keeping its
                        // current text.
                        if (ch3 != null)
                        {
                            string ch3Str = ch3.ToString();
                            if (ch3Str.StartsWith(DocumentStrings.LocalizedStrings.P(), StringComparison.OrdinalIgnoreCase))
                            {
                                ch3Str = DocumentStrings.LocalizedStrings.Dc() + ch3Str.Substring(3);
                            }
                            printHeaderRight = ch3Str;
                        }
                        else
                        {
                            printHeaderRight = DocumentStrings.LocalizedStrings.tH();
                        }

                        object ch4 = key.GetValue(DocumentStrings.LocalizedStrings.aqW());
                        if (ch4 != null)
                            printFooterLeft = ch4.ToString();

                        object chgn = key.GetValue(DocumentStrings.LocalizedStrings.aqw());
                        if (chgn != null)
                            printFooterCenter = chgn.ToString();

                        object chft = key.GetValue(DocumentStrings.LocalizedStrings.aqX());
                        if (chft != null)
                            printFooterRight = chft.ToString();

                        object chtp = key.GetValue(DocumentStrings.LocalizedStrings.aqx());
                        if (chtp != null)
                        {
                            string chtpStr = chtp.ToString();
                            if (chtpStr == DocumentStrings.LocalizedStrings.tE() || string.IsNullOrEmpty(chtpStr)) chtpStr = DocumentStrings.LocalizedStrings.tF();
                            printTextFont = chtpStr;
                        }

                        object chaf = key.GetValue(DocumentStrings.LocalizedStrings.aqY());
                        if (chaf != null)
                        {
                            string chafStr = chaf.ToString();
                            // The regex replacement runs whenever the value exists, matching the
                            // setter, not the getter's Rg() check.
                            printReplacePattern = Regex.Replace(chafStr, DocumentStrings.LocalizedStrings.hc(), DocumentStrings.LocalizedStrings.hD());
                        }

                        // The lambda uses the key opened by the enclosing using block, so it works
                        // only inside that block. A stored value is kept only within 6 to 36
                        // inclusive: "36" is kept, while "5.5", text that does not parse or a
                        // missing value give the fallback. A reload therefore discards unsaved
                        // sizes.
                        Func<string, float, float> getFnt = (valName, defSz) =>
                        {
                            object v = key.GetValue(valName);
                            if (v != null && float.TryParse(v.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out float parsed))
                            {
                                if (parsed >= 6f && parsed <= 36f) return parsed;
                            }
                            return defSz;
                        };

                        fontSizeTitle = getFnt(DocumentStrings.LocalizedStrings.aqy(), 12f);
                        fontSizeSubtitle = getFnt(DocumentStrings.LocalizedStrings.aqZ(), 13f);
                        fontSizeHeading1 = getFnt(DocumentStrings.LocalizedStrings.aqz(), 12f);
                        fontSizeHeading2 = getFnt(DocumentStrings.LocalizedStrings.aRA(), 12f);
                        fontSizeHeading3 = getFnt(DocumentStrings.LocalizedStrings.aRa(), 13f);
                        fontSizeHeading4 = getFnt(DocumentStrings.LocalizedStrings.aRB(), 13f);
                        fontSizeHeading5 = getFnt(DocumentStrings.LocalizedStrings.aRb(), 12f);
                        fontSizeHeading6 = getFnt(DocumentStrings.LocalizedStrings.aRC(), 14f);
                        fontSizeBody = getFnt(DocumentStrings.LocalizedStrings.aRc(), 12f);
                        fontSizeCaption = getFnt(DocumentStrings.LocalizedStrings.aRD(), 11f);
                        fontSizeQuote = getFnt(DocumentStrings.LocalizedStrings.aRd(), 14f);
                        fontSizeCode = getFnt(DocumentStrings.LocalizedStrings.aRE(), 14f);
                        fontSizeList = getFnt(DocumentStrings.LocalizedStrings.aRe(), 14f);
                        fontSizeFootnote = getFnt(DocumentStrings.LocalizedStrings.aRF(), 14f);
                        fontSizeTable = getFnt(DocumentStrings.LocalizedStrings.aRf(), 15f);
                        fontSizeTableHeader = getFnt(DocumentStrings.LocalizedStrings.aRG(), 14f);
                        fontSizeTableCell = getFnt(DocumentStrings.LocalizedStrings.aRg(), 14f);
                        fontSizeSidebar = getFnt(DocumentStrings.LocalizedStrings.aRH(), 14f);
                        fontSizeLink = getFnt(DocumentStrings.LocalizedStrings.aRh(), 14f);
                        fontSizeLabel = getFnt(DocumentStrings.LocalizedStrings.aRI(), 12f);
                        fontSizeMenu = getFnt(DocumentStrings.LocalizedStrings.aRi(), 14f);
                        fontSizeToolbar = getFnt(DocumentStrings.LocalizedStrings.aRJ(), 14f);
                        fontSizeStatus = getFnt(DocumentStrings.LocalizedStrings.aRj(), 12f);
                        fontSizeDialog = getFnt(DocumentStrings.LocalizedStrings.aRK(), 14f);
                        fontSizeTooltip = getFnt(DocumentStrings.LocalizedStrings.aRk(), 14f);

                        // Keyword lists are stored as raw text here and split only when they are
                        // read. The enabled flag follows the same nonzero rule as the other
                        // switches.
                        object kmg = key.GetValue(DocumentStrings.LocalizedStrings.aRL());
                        if (kmg != null)
                        {
                            headerKeywords = kmg.ToString();
                        }

                        object kmh = key.GetValue(DocumentStrings.LocalizedStrings.aRl());
                        if (kmh != null)
                        {
                            footerKeywords = kmh.ToString();
                        }

                        object kmc = key.GetValue(DocumentStrings.LocalizedStrings.aRM());
                        if (kmc != null)
                        {
                            keywordsEnabled = !(Convert.ToInt32(kmc) == 0);
                        }
                    }
                }
            }
            catch { }
            finally
            {
                // Always mark as loaded, even after an exception, to avoid reloading endlessly
                isLoaded = true;
            }
        }

        /// <summary>
        /// Null arguments become the A() string before anything is stored. Memory is updated before
        /// the write, so if the registry write fails, the in-memory values still hold the new text.
        /// This does not mark settings as loaded, so a later first read reloads what was written.
        /// </summary>
        public static void SaveHeaderSet(string headerLeftText, string headerCenterText, string headerRightText, string footerLeftText, string footerCenterText, string footerRightText, string font, string titleFontName)
        {
            headerLeft = headerLeftText ?? DocumentStrings.LocalizedStrings.A();
            headerCenter = headerCenterText ?? DocumentStrings.LocalizedStrings.A();
            headerRight = headerRightText ?? DocumentStrings.LocalizedStrings.A();
            footerLeft = footerLeftText ?? DocumentStrings.LocalizedStrings.A();
            footerCenter = footerCenterText ?? DocumentStrings.LocalizedStrings.A();
            footerRight = footerRightText ?? DocumentStrings.LocalizedStrings.A();
            textFont = font ?? DocumentStrings.LocalizedStrings.A();
            titleFont = titleFontName ?? DocumentStrings.LocalizedStrings.A();

            try
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(DocumentStrings.LocalizedStrings.aqh()))
                {
                    if (key != null)
                    {
                        key.SetValue(DocumentStrings.LocalizedStrings.aqm(), headerLeft);
                        key.SetValue(DocumentStrings.LocalizedStrings.aqn(), headerCenter);
                        key.SetValue(DocumentStrings.LocalizedStrings.aqo(), headerRight);
                        key.SetValue(DocumentStrings.LocalizedStrings.aqp(), footerLeft);
                        key.SetValue(DocumentStrings.LocalizedStrings.aqq(), footerCenter);
                        key.SetValue(DocumentStrings.LocalizedStrings.aqr(), footerRight);
                        key.SetValue(DocumentStrings.LocalizedStrings.aqs(), textFont);
                        key.SetValue(DocumentStrings.LocalizedStrings.aqt(), titleFont);
                        // Legacy keys are written as well for older installs
                        key.SetValue(DocumentStrings.LocalizedStrings.aqN(), headerLeft);
                        key.SetValue(DocumentStrings.LocalizedStrings.aqO(), headerCenter);
                        key.SetValue(DocumentStrings.LocalizedStrings.aqP(), headerRight);
                        key.SetValue(DocumentStrings.LocalizedStrings.aqQ(), footerLeft);
                        key.SetValue(DocumentStrings.LocalizedStrings.aqR(), footerCenter);
                        key.SetValue(DocumentStrings.LocalizedStrings.aqS(), footerRight);
                        key.SetValue(DocumentStrings.LocalizedStrings.aqT(), textFont);
                        key.SetValue(DocumentStrings.LocalizedStrings.aqU(), titleFont);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// printHeaderRight is stored here without the prefix rewrite, which is applied later by
        /// the PrintHeaderRight getter or on load. A non-empty pattern goes through the hc()/hD()
        /// regex replacement, while null or empty becomes the A() string.
        /// </summary>
        public static void SavePrintHeaderSet(string headerLeftText, string headerCenterText, string headerRightText, string footerLeftText, string footerCenterText, string footerRightText, string font, string pattern)
        {
            printHeaderLeft = headerLeftText ?? DocumentStrings.LocalizedStrings.A();
            printHeaderCenter = headerCenterText ?? DocumentStrings.LocalizedStrings.A();
            printHeaderRight = headerRightText ?? DocumentStrings.LocalizedStrings.A();
            printFooterLeft = footerLeftText ?? DocumentStrings.LocalizedStrings.A();
            printFooterCenter = footerCenterText ?? DocumentStrings.LocalizedStrings.A();
            printFooterRight = footerRightText ?? DocumentStrings.LocalizedStrings.A();
            printTextFont = font ?? DocumentStrings.LocalizedStrings.A();
            if (!string.IsNullOrEmpty(pattern))
            {
                printReplacePattern = Regex.Replace(pattern, DocumentStrings.LocalizedStrings.hc(), DocumentStrings.LocalizedStrings.hD());
            }
            else
            {
                printReplacePattern = DocumentStrings.LocalizedStrings.A();
            }

            try
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(DocumentStrings.LocalizedStrings.aqh()))
                {
                    if (key != null)
                    {
                        key.SetValue(DocumentStrings.LocalizedStrings.aqu(), printHeaderLeft);
                        key.SetValue(DocumentStrings.LocalizedStrings.aqV(), printHeaderCenter);
                        key.SetValue(DocumentStrings.LocalizedStrings.aqv(), printHeaderRight);
                        key.SetValue(DocumentStrings.LocalizedStrings.aqW(), printFooterLeft);
                        key.SetValue(DocumentStrings.LocalizedStrings.aqw(), printFooterCenter);
                        key.SetValue(DocumentStrings.LocalizedStrings.aqX(), printFooterRight);
                        key.SetValue(DocumentStrings.LocalizedStrings.aqx(), printTextFont);
                        key.SetValue(DocumentStrings.LocalizedStrings.aqY(), printReplacePattern);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// The arguments are routed by mode. In compact mode the last argument becomes the print
        /// replace pattern. Otherwise it becomes titleFont, which is the same pairing
        /// ActiveReplacePattern uses.
        /// </summary>
        public static void SaveTextSet(string l1, string l2, string l3, string l4, string l5, string l6, string font, string last)
        {
            if (IsCompactMode())
                SavePrintHeaderSet(l1, l2, l3, l4, l5, l6, font, last);
            else
                SaveHeaderSet(l1, l2, l3, l4, l5, l6, font, last);
        }

        /// <summary>
        /// Memory is updated first, then each size is written as text. The list and footnote sizes
        /// default to 14 when omitted. Because the loader accepts only 6 to 36, saving 40 for body
        /// keeps 40 for this session, but the next load gives 12.
        /// </summary>
        public static void SaveFontSizes(float title, float subtitle, float heading1, float heading2, float heading3, float heading4, float heading5, float heading6, float body, float caption, float quote, float code,
            float list = 14f, float footnote = 14f)
        {
            fontSizeTitle = title;
            fontSizeSubtitle = subtitle;
            fontSizeHeading1 = heading1;
            fontSizeHeading2 = heading2;
            fontSizeHeading3 = heading3;
            fontSizeHeading4 = heading4;
            fontSizeHeading5 = heading5;
            fontSizeHeading6 = heading6;
            fontSizeBody = body;
            fontSizeCaption = caption;
            fontSizeQuote = quote;
            fontSizeCode = code;
            fontSizeList = list;
            fontSizeFootnote = footnote;

            try
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(DocumentStrings.LocalizedStrings.aqh()))
                {
                    if (key != null)
                    {
                        // The invariant culture keeps '.' as the decimal separator, which is what
                        // LoadFromRegistry's invariant parse expects.
                        string fmt = DocumentStrings.LocalizedStrings.aRm();
                        key.SetValue(DocumentStrings.LocalizedStrings.aqy(), title.ToString(fmt, System.Globalization.CultureInfo.InvariantCulture));
                        key.SetValue(DocumentStrings.LocalizedStrings.aqZ(), subtitle.ToString(fmt, System.Globalization.CultureInfo.InvariantCulture));
                        key.SetValue(DocumentStrings.LocalizedStrings.aqz(), heading1.ToString(fmt, System.Globalization.CultureInfo.InvariantCulture));
                        key.SetValue(DocumentStrings.LocalizedStrings.aRA(), heading2.ToString(fmt, System.Globalization.CultureInfo.InvariantCulture));
                        key.SetValue(DocumentStrings.LocalizedStrings.aRN(), heading3.ToString(fmt, System.Globalization.CultureInfo.InvariantCulture));
                        key.SetValue(DocumentStrings.LocalizedStrings.aRa(), heading3.ToString(fmt, System.Globalization.CultureInfo.InvariantCulture));
                        key.SetValue(DocumentStrings.LocalizedStrings.aRB(), heading4.ToString(fmt, System.Globalization.CultureInfo.InvariantCulture));
                        key.SetValue(DocumentStrings.LocalizedStrings.aRb(), heading5.ToString(fmt, System.Globalization.CultureInfo.InvariantCulture));
                        key.SetValue(DocumentStrings.LocalizedStrings.aRC(), heading6.ToString(fmt, System.Globalization.CultureInfo.InvariantCulture));
                        key.SetValue(DocumentStrings.LocalizedStrings.aRc(), body.ToString(fmt, System.Globalization.CultureInfo.InvariantCulture));
                        key.SetValue(DocumentStrings.LocalizedStrings.aRD(), caption.ToString(fmt, System.Globalization.CultureInfo.InvariantCulture));
                        key.SetValue(DocumentStrings.LocalizedStrings.aRd(), quote.ToString(fmt, System.Globalization.CultureInfo.InvariantCulture));
                        key.SetValue(DocumentStrings.LocalizedStrings.aRE(), code.ToString(fmt, System.Globalization.CultureInfo.InvariantCulture));
                        key.SetValue(DocumentStrings.LocalizedStrings.aRe(), list.ToString(fmt, System.Globalization.CultureInfo.InvariantCulture));
                        key.SetValue(DocumentStrings.LocalizedStrings.aRF(), footnote.ToString(fmt, System.Globalization.CultureInfo.InvariantCulture));
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// This covers the eleven sizes SaveFontSizes does not, using the same memory-first,
        /// write-as-text pattern and the same 6 to 36 limit on reload.
        /// </summary>
        public static void SaveTableFontSizes(float table, float tableHeader, float tableCell, float sidebar, float link, float label, float menu, float toolbar, float status, float dialog, float tooltip)
        {
            fontSizeTable = table;
            fontSizeTableHeader = tableHeader;
            fontSizeTableCell = tableCell;
            fontSizeSidebar = sidebar;
            fontSizeLink = link;
            fontSizeLabel = label;
            fontSizeMenu = menu;
            fontSizeToolbar = toolbar;
            fontSizeStatus = status;
            fontSizeDialog = dialog;
            fontSizeTooltip = tooltip;

            try
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(DocumentStrings.LocalizedStrings.aqh()))
                {
                    if (key != null)
                    {
                        string fmt = DocumentStrings.LocalizedStrings.aRm();
                        key.SetValue(DocumentStrings.LocalizedStrings.aRf(), table.ToString(fmt, System.Globalization.CultureInfo.InvariantCulture));
                        key.SetValue(DocumentStrings.LocalizedStrings.aRG(), tableHeader.ToString(fmt, System.Globalization.CultureInfo.InvariantCulture));
                        key.SetValue(DocumentStrings.LocalizedStrings.aRg(), tableCell.ToString(fmt, System.Globalization.CultureInfo.InvariantCulture));
                        key.SetValue(DocumentStrings.LocalizedStrings.aRH(), sidebar.ToString(fmt, System.Globalization.CultureInfo.InvariantCulture));
                        key.SetValue(DocumentStrings.LocalizedStrings.aRh(), link.ToString(fmt, System.Globalization.CultureInfo.InvariantCulture));
                        key.SetValue(DocumentStrings.LocalizedStrings.aRI(), label.ToString(fmt, System.Globalization.CultureInfo.InvariantCulture));
                        key.SetValue(DocumentStrings.LocalizedStrings.aRi(), menu.ToString(fmt, System.Globalization.CultureInfo.InvariantCulture));
                        key.SetValue(DocumentStrings.LocalizedStrings.aRJ(), toolbar.ToString(fmt, System.Globalization.CultureInfo.InvariantCulture));
                        key.SetValue(DocumentStrings.LocalizedStrings.aRj(), status.ToString(fmt, System.Globalization.CultureInfo.InvariantCulture));
                        key.SetValue(DocumentStrings.LocalizedStrings.aRK(), dialog.ToString(fmt, System.Globalization.CultureInfo.InvariantCulture));
                        key.SetValue(DocumentStrings.LocalizedStrings.aRk(), tooltip.ToString(fmt, System.Globalization.CultureInfo.InvariantCulture));
                    }
                }
            }
            catch { }
        }

        public static void ResetFontSizes()
        {
            // These arguments equal the field initializers and the loader's fallbacks, in
            // parameter order.
            SaveFontSizes(12f, 13f, 12f, 12f, 13f, 13f, 12f, 14f, 12f, 11f, 14f, 14f, 14f, 14f);
        }
        public static void ResetTableFontSizes()
        {
            SaveTableFontSizes(15f, 14f, 14f, 14f, 14f, 12f, 14f, 14f, 12f, 14f, 14f);
        }

        /// <summary>
        /// This writes the cached field without loading first. Called before any read, it stores
        /// the initial CheckMode.A.
        /// </summary>
        public static void SaveCurrentMode() => SaveMode(currentMode);
        /// <summary>
        /// This writes the mode's integer value as a DWord without changing currentMode. On load,
        /// only a stored 1 maps to CheckMode.a.
        /// </summary>
        public static void SaveMode(CheckMode value)
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(DocumentStrings.LocalizedStrings.aqh()))
                {
                    if (key != null)
                    {
                        key.SetValue(DocumentStrings.LocalizedStrings.aqk(), (int) value, RegistryValueKind.DWord);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Both values are written as DWords without range checks. The ruler flag is stored as 1 or
        /// 0, and the loader ignores a zoom outside 0 to 100.
        /// </summary>
        public static void SaveZoomSettings(bool rulerEnabled, int zoom)
        {
            showRuler = rulerEnabled;
            zoomPercent = zoom;
            try
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(DocumentStrings.LocalizedStrings.aqh()))
                {
                    if (key != null)
                    {
                        key.SetValue(DocumentStrings.LocalizedStrings.aqL(), rulerEnabled ? 1 : 0, RegistryValueKind.DWord);
                        key.SetValue(DocumentStrings.LocalizedStrings.aql(), zoom, RegistryValueKind.DWord);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// The scale is stored as invariant-culture text. A value outside 8 to 30 is kept in memory
        /// but ignored on the next load.
        /// </summary>
        public static void SaveFontScale(float value)
        {
            fontScale = value;
            try
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(DocumentStrings.LocalizedStrings.aqh()))
                {
                    if (key != null)
                    {
                        key.SetValue(DocumentStrings.LocalizedStrings.aqM(), value.ToString(DocumentStrings.LocalizedStrings.aRm(), System.Globalization.CultureInfo.InvariantCulture));
                    }
                }
            }
            catch { }
        }

        /// <summary>Validates the margins, writes them to the registry and updates the cached values.</summary>
        public static bool TryApplyMargins(
            float top, float bottom, float left, float right,
            bool bordersEnabled, out string errorDetail)
        {
            // When validation fails, nothing is written, the cached margins stay unchanged and
            // errorDetail carries ValidateMargins' message.
            if (!ValidateMargins(top, bottom, left, right, out errorDetail))
            {
                return false;
            }

            try
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(DocumentStrings.LocalizedStrings.aqh()))
                {
                    if (key != null)
                    {
                        string fmt = DocumentStrings.LocalizedStrings.aRm();
                        key.SetValue(DocumentStrings.LocalizedStrings.aqI(), top.ToString(fmt, System.Globalization.CultureInfo.InvariantCulture));
                        key.SetValue(DocumentStrings.LocalizedStrings.aqi(), bottom.ToString(fmt, System.Globalization.CultureInfo.InvariantCulture));
                        key.SetValue(DocumentStrings.LocalizedStrings.aqJ(), left.ToString(fmt, System.Globalization.CultureInfo.InvariantCulture));
                        key.SetValue(DocumentStrings.LocalizedStrings.aqj(), right.ToString(fmt, System.Globalization.CultureInfo.InvariantCulture));

                        // Ruler, zoom and font scale are rewritten from the in-memory cache. This
                        // method does not load first, so if called before any read, it stores the
                        // initial values (ruler on, zoom 0, scale 13) over the saved ones. It then
                        // marks settings as loaded, so no load follows to replace them.
                        key.SetValue(DocumentStrings.LocalizedStrings.aqK(), bordersEnabled ? 1 : 0);
                        key.SetValue(DocumentStrings.LocalizedStrings.aqL(), showRuler ? 1 : 0, RegistryValueKind.DWord);
                        key.SetValue(DocumentStrings.LocalizedStrings.aql(), zoomPercent, RegistryValueKind.DWord);
                        key.SetValue(DocumentStrings.LocalizedStrings.aqM(), fontScale.ToString(fmt, System.Globalization.CultureInfo.InvariantCulture));
                    }
                }

                // The cache is updated only after the writes finish. This also happens when the
                // key could not be created, in which case the method still returns true. Setting
                // isLoaded keeps a later getter from reloading and overwriting these values.
                topMargin = top;
                bottomMargin = bottom;
                leftMargin = left;
                rightMargin = right;
                printBorders = bordersEnabled;
                isLoaded = true;

                errorDetail = null;
                return true;
            }
            catch (Exception ex)
            {
                // Any values written before the exception remain in the registry, while the cached
                // margins keep their previous values.
                errorDetail = DocumentStrings.LocalizedStrings.aRn() + ex.Message;
                return false;
            }
        }

        /// <summary>Writes the currently cached margin values back to the registry.</summary>
        public static void ApplyMargins()
        {
            // The raw cached fields are passed, not the getters, so the compact-mode overrides
            // play no part. The result is discarded, and if a cached margin is out of range,
            // nothing is written.
            TryApplyMargins(topMargin, bottomMargin, leftMargin, rightMargin, printBorders, out _);
        }

        /// <summary>Restores the default margins.</summary>
        public static void ApplyDefaultMargins()
        {
            // The values 2, 2, 3 and 2 each fall within their ranges. The right margin's 2 is
            // exactly that range's inclusive upper bound.
            TryApplyMargins(2f, 2f, 3f, 2f, true, out _);
        }

        /// <summary>
        /// Returns def for null, empty, unparsable or out-of-range input. Both bounds are
        /// inclusive, and a comma is taken as the decimal point, so "2,5" reads as 2.5 and "2,6"
        /// for the top margin returns the 2 cm default.
        /// </summary>
        private static float ParseCentimetres(string str, float mn, float mx, float def)
        {
            if (string.IsNullOrEmpty(str)) return def;
            // Surrounding whitespace is removed before the comma is swapped. For the left margin,
            // " 3,2 " becomes "3.2", which lies within 3 to 3.5 and is returned.
            str = str.Trim().Replace(',', '.');
            if (float.TryParse(str, System.Globalization.NumberStyles.Float, 
                System.Globalization.CultureInfo.InvariantCulture, out float v) && v >= mn && v <= mx)
                return v;
            return def;
        }

        /// <summary>Checks that each margin lies within its allowed range.</summary>
        public static bool ValidateMargins(float top, float bottom, float left, float right,
            out string errorMsg)
        {
            // Checks run in the order top, bottom, left, right, and only the first failure is
            // reported. Format arguments are {0} the value, {1} the minimum, {2} the maximum. Both
            // bounds are inclusive: a top margin of 2.5 passes and 2.51 fails.
            if (top < DefaultTopMargin || top > DefaultTopMarginMax)
            {
                errorMsg = string.Format(DocumentStrings.LocalizedStrings.aRO(),
                    top, DefaultTopMargin, DefaultTopMarginMax);
                return false;
            }
            if (bottom < DefaultBottomMargin || bottom > DefaultBottomMarginMax)
            {
                errorMsg = string.Format(DocumentStrings.LocalizedStrings.aRo(),
                    bottom, DefaultBottomMargin, DefaultBottomMarginMax);
                return false;
            }
            if (left < DefaultLeftMargin || left > DefaultLeftMarginMax)
            {
                errorMsg = string.Format(DocumentStrings.LocalizedStrings.aRP(),
                    left, DefaultLeftMargin, DefaultLeftMarginMax);
                return false;
            }
            if (right < DefaultRightMargin || right > DefaultRightMarginMax)
            {
                errorMsg = string.Format(DocumentStrings.LocalizedStrings.aRp(),
                    right, DefaultRightMargin, DefaultRightMarginMax);
                return false;
            }
            // On success the message is null, which TryApplyMargins relies on when it returns
            // true.
            errorMsg = null;
            return true;
        }

        public static string HeaderKeywords()
        {
            EnsureLoaded();
            return headerKeywords;
        }
        /// <summary>
        /// Null is replaced with the A() string. This changes memory only; SaveKeywords persists
        /// it.
        /// </summary>
        public static void HeaderKeywords(string value) { headerKeywords = value ?? DocumentStrings.LocalizedStrings.A(); }

        public static string FooterKeywords()
        {
            EnsureLoaded();
            return footerKeywords;
        }
        public static void FooterKeywords(string value) { footerKeywords = value ?? DocumentStrings.LocalizedStrings.A(); }

        public static bool KeywordsEnabled()
        {
            EnsureLoaded();
            return keywordsEnabled;
        }
        public static void KeywordsEnabled(bool value) { keywordsEnabled = value; }

        /// <summary>
        /// Each call builds a new set. The list is split on semicolons, commas, CR and LF, entries
        /// are trimmed, and whitespace-only entries are dropped. Matching ignores case, so "Alpha;
        /// beta,ALPHA\r\n" gives the two entries "Alpha" and "beta", with the first spelling kept.
        /// </summary>
        public static HashSet<string> GetHeaderKeywords()
        {
            EnsureLoaded();
            HashSet<string> set = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            string str = headerKeywords;
            if (!string.IsNullOrEmpty(str))
            {
                string[] parts = str.Split(new[] { ';', ',', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string kw in parts)
                {
                    string trimmed = kw.Trim();
                    if (!string.IsNullOrEmpty(trimmed)) set.Add(trimmed);
                }
            }
            return set;
        }

        public static HashSet<string> GetFooterKeywords()
        {
            EnsureLoaded();
            // This uses the same splitting, trimming and case-insensitive de-duplication as
            // GetHeaderKeywords, applied to the footer list.
            HashSet<string> set = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            string str = footerKeywords;
            if (!string.IsNullOrEmpty(str))
            {
                string[] parts = str.Split(new[] { ';', ',', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string kw in parts)
                {
                    string trimmed = kw.Trim();
                    if (!string.IsNullOrEmpty(trimmed)) set.Add(trimmed);
                }
            }
            return set;
        }

        /// <summary>
        /// The list argument becomes the header keywords, ignList the footer keywords and
        /// autoFixEnabled the enabled flag, with null replaced by the A() string. Memory is updated
        /// before the write, and write errors are swallowed.
        /// </summary>
        public static void SaveKeywords(string list, string ignList, bool autoFixEnabled)
        {
            headerKeywords = list ?? DocumentStrings.LocalizedStrings.A();
            footerKeywords = ignList ?? DocumentStrings.LocalizedStrings.A();
            keywordsEnabled = autoFixEnabled;
            
            try
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(DocumentStrings.LocalizedStrings.aqh()))
                {
                    if (key != null)
                    {
                        key.SetValue(DocumentStrings.LocalizedStrings.aRL(), headerKeywords);
                        key.SetValue(DocumentStrings.LocalizedStrings.aRl(), footerKeywords);
                        // This is stored as a 1 or 0 DWord, which the loader reads back with the
                        // nonzero-means-on rule.
                        key.SetValue(DocumentStrings.LocalizedStrings.aRM(), keywordsEnabled ? 1 : 0, RegistryValueKind.DWord);
                    }
                }
            }
            catch { }
        }
    }
}
