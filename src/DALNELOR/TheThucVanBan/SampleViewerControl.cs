/*
 * Shows a three-part panel for picking one of a fixed list of sample document formats, previewing
 * its page images and opening the matching PDF. The constructor fills the sample list first and
 * then builds a header, a selector with toolbar, and a scrolling preview panel. Changing the combo
 * selection, zooming and resetting the fit all call LoadPreviewImage, which takes bitmaps from
 * embedded resources or, failing that, from image files found by a folder search, and stacks them
 * vertically at a size set by the shared _zoomLevel. Opening a PDF tries a file on disk, then an
 * embedded copy written to a temp folder, then asks the user to locate it. The folder the user
 * picks is saved in the current user's registry, and both folder searches read that value first.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Reflection;
using Microsoft.Win32;

namespace DALNELOR.TheThucVanBan
{
    /// <summary>
    /// 3-panel VSTO UserControl – DALNELOR Thể thức Văn bản sample viewer.
    /// Options: page previews, zoom ±, Fit to width, open PDF.
    /// </summary>
    [ComVisible(true)]
    [ProgId("DALNELOR.TheThucVanBan.Offline.SampleViewerControl")]
    [Guid("D8E5F92A-4B3C-4E1D-9F2A-8C7E6D5B4A3C")]
    public class SampleViewerControl : UserControl
    {
        // ── Data model ──────────────────────────────────────────────────────────
        public class SampleEntry
        {
            private string title;
            public string Title
            {
                get { return title; }
                set { title = value; }
            }
            /// <summary>
            /// Used as the PDF name for the disk search, as the temp file name when an embedded
            /// copy is extracted, and, without its extension, as the base name for preview image
            /// files.
            /// </summary>
            private string fileName;
            public string FileName
            {
                get { return fileName; }
                set { fileName = value; }
            }
            private string description;
            public string Description
            {
                get { return description; }
                set { description = value; }
            }
            private string note;
            public string Note
            {
                get { return note; }
                set { note = value; }
            }
            /// <summary>
            /// Manifest resource name of an embedded PDF; BtnOpenPdf_Click uses it only when no
            /// file is found on disk.
            /// </summary>
            private string resourceName;
            public string ResourceName
            {
                get { return resourceName; }
                set { resourceName = value; }
            }
            /// <summary>
            /// Manifest resource names of the preview images, decoded in array order so each
            /// becomes one stacked page; the disk search runs only if none of them decodes.
            /// </summary>
            private string[] imageResources;
            public string[] ImageResources
            {
                get { return imageResources; }
                set { imageResources = value; }
            }
        }
        // ── UI fields ───────────────────────────────────────────────────────────
        private List<SampleEntry> _samples;
        /// <summary>
        /// Its item indexes match _samples indexes because items are added from the list in the
        /// same order, so SelectedIndex is used directly as a list index.
        /// </summary>
        private ComboBox     cboSamples;
        private Button       btnPrev, btnNext, btnZoomOut, btnZoomIn, btnFit, btnOpenPdf;
        /// <summary>
        /// The preview panel's child controls are replaced on every load, and the PictureBoxes in
        /// it own the bitmaps they show.
        /// </summary>
        private Panel        pnlImage;
		private Microsoft.Office.Interop.Word.Application _wordApp;
        /// <summary>
        /// Multiplier on the available panel width; AdjustZoom keeps it between 0.4 and 2.5, and
        /// FitToWidth resets it to 1.
        /// </summary>
        private float _zoomLevel = 1.0f;

        // ── Constructor ─────────────────────────────────────────────────────────
        public SampleViewerControl()
        {
            // The data must exist before the UI is built, because InitializeComponent fills the
            // combo box from _samples.
            InitializeData();
            InitializeComponent();
            // Setting SelectedIndex raises SelectedIndexChanged, so the fifth entry's preview
            // loads here during construction, before any user action.
            if (cboSamples.Items.Count > 0) cboSamples.SelectedIndex = 4;
        }

        /// <summary>
        /// Only stores the reference; nothing else in this class reads _wordApp.
        /// </summary>
        public void SetWordApp(Microsoft.Office.Interop.Word.Application app)
        {
            _wordApp = app;
        }

        // ── Data ────────────────────────────────────────────────────────────────
        private void InitializeData()
        {
            // Fifteen entries, and their order is the combo order that Prev and Next step through;
            // only the last entry has two image resources, and every value comes from
            // DocumentStrings.
            _samples = new List<SampleEntry>
            {
                new SampleEntry
                {
                    Title = DocumentStrings.LocalizedStrings.asB(),
                    FileName = DocumentStrings.LocalizedStrings.asb(),
                    Description = DocumentStrings.LocalizedStrings.asC(),
                    Note = DocumentStrings.LocalizedStrings.asc(),
                    ResourceName = DocumentStrings.LocalizedStrings.asD(),
                    ImageResources = new[] { DocumentStrings.LocalizedStrings.asd() }
                },
                new SampleEntry
                {
                    Title = DocumentStrings.LocalizedStrings.asE(),
                    FileName = DocumentStrings.LocalizedStrings.ase(),
                    Description = DocumentStrings.LocalizedStrings.asF(),
                    Note = DocumentStrings.LocalizedStrings.asf(),
                    ResourceName = DocumentStrings.LocalizedStrings.asG(),
                    ImageResources = new[] { DocumentStrings.LocalizedStrings.asg() }
                },
                new SampleEntry
                {
                    Title = DocumentStrings.LocalizedStrings.asH(),
                    FileName = DocumentStrings.LocalizedStrings.ash(),
                    Description = DocumentStrings.LocalizedStrings.asI(),
                    Note = DocumentStrings.LocalizedStrings.asi(),
                    ResourceName = DocumentStrings.LocalizedStrings.asJ(),
                    ImageResources = new[] { DocumentStrings.LocalizedStrings.asj() }
                },
                new SampleEntry
                {
                    Title = DocumentStrings.LocalizedStrings.asK(),
                    FileName = DocumentStrings.LocalizedStrings.ask(),
                    Description = DocumentStrings.LocalizedStrings.asL(),
                    Note = DocumentStrings.LocalizedStrings.asl(),
                    ResourceName = DocumentStrings.LocalizedStrings.asM(),
                    ImageResources = new[] { DocumentStrings.LocalizedStrings.asm() }
                },
                new SampleEntry
                {
                    Title = DocumentStrings.LocalizedStrings.asN(),
                    FileName = DocumentStrings.LocalizedStrings.asn(),
                    Description = DocumentStrings.LocalizedStrings.asO(),
                    Note = DocumentStrings.LocalizedStrings.aso(),
                    ResourceName = DocumentStrings.LocalizedStrings.asP(),
                    ImageResources = new[] { DocumentStrings.LocalizedStrings.asp() }
                },
                new SampleEntry
                {
                    Title = DocumentStrings.LocalizedStrings.asQ(),
                    FileName = DocumentStrings.LocalizedStrings.asq(),
                    Description = DocumentStrings.LocalizedStrings.asR(),
                    Note = DocumentStrings.LocalizedStrings.asr(),
                    ResourceName = DocumentStrings.LocalizedStrings.asS(),
                    ImageResources = new[] { DocumentStrings.LocalizedStrings.ass() }
                },
                new SampleEntry
                {
                    Title = DocumentStrings.LocalizedStrings.asT(),
                    FileName = DocumentStrings.LocalizedStrings.ast(),
                    Description = DocumentStrings.LocalizedStrings.asU(),
                    Note = DocumentStrings.LocalizedStrings.asu(),
                    ResourceName = DocumentStrings.LocalizedStrings.asV(),
                    ImageResources = new[] { DocumentStrings.LocalizedStrings.asv() }
                },
                new SampleEntry
                {
                    Title = DocumentStrings.LocalizedStrings.asW(),
                    FileName = DocumentStrings.LocalizedStrings.asw(),
                    Description = DocumentStrings.LocalizedStrings.asX(),
                    Note = DocumentStrings.LocalizedStrings.asx(),
                    ResourceName = DocumentStrings.LocalizedStrings.asY(),
                    ImageResources = new[] { DocumentStrings.LocalizedStrings.asy() }
                },
                new SampleEntry
                {
                    Title = DocumentStrings.LocalizedStrings.asZ(),
                    FileName = DocumentStrings.LocalizedStrings.asz(),
                    Description = DocumentStrings.LocalizedStrings.aTA(),
                    Note = DocumentStrings.LocalizedStrings.aTa(),
                    ResourceName = DocumentStrings.LocalizedStrings.aTB(),
                    ImageResources = new[] { DocumentStrings.LocalizedStrings.aTb() }
                },
                new SampleEntry
                {
                    Title = DocumentStrings.LocalizedStrings.aTC(),
                    FileName = DocumentStrings.LocalizedStrings.aTc(),
                    Description = DocumentStrings.LocalizedStrings.aTD(),
                    Note = DocumentStrings.LocalizedStrings.aTd(),
                    ResourceName = DocumentStrings.LocalizedStrings.aTE(),
                    ImageResources = new[] { DocumentStrings.LocalizedStrings.aTe() }
                },
                new SampleEntry
                {
                    Title = DocumentStrings.LocalizedStrings.aTF(),
                    FileName = DocumentStrings.LocalizedStrings.aTf(),
                    Description = DocumentStrings.LocalizedStrings.aTG(),
                    Note = DocumentStrings.LocalizedStrings.aTg(),
                    ResourceName = DocumentStrings.LocalizedStrings.aTH(),
                    ImageResources = new[] { DocumentStrings.LocalizedStrings.aTh() }
                },
                new SampleEntry
                {
                    Title = DocumentStrings.LocalizedStrings.aTI(),
                    FileName = DocumentStrings.LocalizedStrings.aTi(),
                    Description = DocumentStrings.LocalizedStrings.aTJ(),
                    Note = DocumentStrings.LocalizedStrings.aTj(),
                    ResourceName = DocumentStrings.LocalizedStrings.aTK(),
                    ImageResources = new[] { DocumentStrings.LocalizedStrings.aTk() }
                },
                new SampleEntry
                {
                    Title = DocumentStrings.LocalizedStrings.aTL(),
                    FileName = DocumentStrings.LocalizedStrings.aTl(),
                    Description = DocumentStrings.LocalizedStrings.aTM(),
                    Note = DocumentStrings.LocalizedStrings.aTm(),
                    ResourceName = DocumentStrings.LocalizedStrings.aTN(),
                    ImageResources = new[] { DocumentStrings.LocalizedStrings.aTn() }
                },
                new SampleEntry
                {
                    Title = DocumentStrings.LocalizedStrings.aTO(),
                    FileName = DocumentStrings.LocalizedStrings.aTo(),
                    Description = DocumentStrings.LocalizedStrings.aTP(),
                    Note = DocumentStrings.LocalizedStrings.aTp(),
                    ResourceName = DocumentStrings.LocalizedStrings.aTQ(),
                    ImageResources = new[] { DocumentStrings.LocalizedStrings.aTq() }
                },
                new SampleEntry
                {
                    Title = DocumentStrings.LocalizedStrings.aTR(),
                    FileName = DocumentStrings.LocalizedStrings.aTr(),
                    Description = DocumentStrings.LocalizedStrings.aTS(),
                    Note = DocumentStrings.LocalizedStrings.aTs(),
                    ResourceName = DocumentStrings.LocalizedStrings.aTT(),
                    ImageResources = new[] { DocumentStrings.LocalizedStrings.aTt(), DocumentStrings.LocalizedStrings.aTU() }
                }
            };
        }

        // ── Build UI ─────────────────────────────────────────────────────────────
        private void InitializeComponent()
        {
            Font = new Font(DocumentStrings.LocalizedStrings.SF(), 9f, FontStyle.Regular);
            BackColor = Color.White;
            Dock = DockStyle.Fill;

            // 1. HEADER
            Panel pnlHeader = new Panel
            {
                Dock = DockStyle.Top,
                Height = 65,
                BackColor = Color.FromArgb(16, 110, 190),
                Padding = new Padding(12, 10, 12, 10)
            };
            Label lblTitle = new Label
            {
                Text = DocumentStrings.LocalizedStrings.aTu(),
                Font = new Font(DocumentStrings.LocalizedStrings.SF(), 11f, FontStyle.Bold),
                ForeColor = Color.White,
                Location = new Point(12, 10),
                AutoSize = true
            };
            Label lblSubtitle = new Label
            {
                Text = DocumentStrings.LocalizedStrings.aTV(),
                Font = new Font(DocumentStrings.LocalizedStrings.SF(), 8.5f, FontStyle.Regular),
                ForeColor = Color.FromArgb(220, 235, 255),
                Location = new Point(13, 35),
                AutoSize = true
            };
            pnlHeader.Controls.Add(lblTitle);
            pnlHeader.Controls.Add(lblSubtitle);

            // 2. SELECTOR + TOOLBAR PANEL
            Panel pnlSelector = new Panel
            {
                Dock = DockStyle.Top,
                Height = 100,
                BackColor = Color.FromArgb(245, 247, 250),
                Padding = new Padding(10, 6, 10, 6)
            };
            Label lblSelectFormat = new Label
            {
                Text = DocumentStrings.LocalizedStrings.aTv(),
                Font = new Font(DocumentStrings.LocalizedStrings.SF(), 9f, FontStyle.Bold),
                ForeColor = Color.FromArgb(40, 40, 40),
                Location = new Point(10, 6),
                AutoSize = true
            };

            ComboBox cbo = new ComboBox
            {
                DropDownStyle = ComboBoxStyle.DropDownList,
                Font = new Font(DocumentStrings.LocalizedStrings.SF(), 9.5f, FontStyle.Regular),
                Location = new Point(10, 26),
                Width = 600,
                Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right
            };
            cboSamples = cbo;
            foreach (SampleEntry s in _samples) cboSamples.Items.Add(s.Title);
            cboSamples.SelectedIndexChanged += new EventHandler(CboSamples_SelectedIndexChanged);

            FlowLayoutPanel toolbar = new FlowLayoutPanel
            {
                Location = new Point(10, 58),
                Height = 36,
                Width = 600,
                Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right,
                WrapContents = false,
                AutoScroll = true,
                Margin = new Padding(0),
                Padding = new Padding(0)
            };

            btnPrev = CreateToolButton(DocumentStrings.LocalizedStrings.aTW());
            btnPrev.Click += (s, e) =>
            {
                int idx = cboSamples.SelectedIndex;
                if (idx > 0) cboSamples.SelectedIndex = idx - 1;
            };

            btnNext = CreateToolButton(DocumentStrings.LocalizedStrings.aTw());
            btnNext.Click += (s, e) =>
            {
                int idx = cboSamples.SelectedIndex;
                if (idx < cboSamples.Items.Count - 1) cboSamples.SelectedIndex = idx + 1;
            };

            btnZoomOut = CreateToolButton(DocumentStrings.LocalizedStrings.aTX());
            btnZoomOut.Click += (s, e) => AdjustZoom(-0.15f);

            btnZoomIn = CreateToolButton(DocumentStrings.LocalizedStrings.aTx());
            btnZoomIn.Click += (s, e) => AdjustZoom(0.15f);

            btnFit = CreateToolButton(DocumentStrings.LocalizedStrings.aTY());
            btnFit.Click += (s, e) => FitToWidth();

            btnOpenPdf = new Button
            {
                Text = DocumentStrings.LocalizedStrings.aTy(),
                Font = new Font(DocumentStrings.LocalizedStrings.SF(), 9f, FontStyle.Bold),
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                Height = 28,
                Padding = new Padding(8, 0, 8, 0),
                BackColor = Color.FromArgb(16, 110, 190),
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat,
                Cursor = Cursors.Hand,
                Margin = new Padding(2, 0, 4, 0),
                UseVisualStyleBackColor = false
            };
            btnOpenPdf.FlatAppearance.BorderSize = 0;
            btnOpenPdf.Click += new EventHandler(BtnOpenPdf_Click);

            toolbar.Controls.Add(btnPrev);
            toolbar.Controls.Add(btnNext);
            toolbar.Controls.Add(btnZoomOut);
            toolbar.Controls.Add(btnZoomIn);
            toolbar.Controls.Add(btnFit);
            toolbar.Controls.Add(btnOpenPdf);

            pnlSelector.Controls.Add(lblSelectFormat);
            pnlSelector.Controls.Add(cboSamples);
            pnlSelector.Controls.Add(toolbar);

            // 3. PREVIEW VIEWPORT
            Panel pnlPreview = new Panel
            {
                Dock = DockStyle.Fill,
                AutoScroll = true,
                BackColor = Color.FromArgb(225, 230, 238),
                Padding = new Padding(15)
            };
            pnlImage = pnlPreview;

            // Handle window resizing to center images
            pnlImage.Resize += (s, e) =>
            {
                int w = pnlImage.ClientSize.Width;
                foreach (Control ctrl in pnlImage.Controls)
                {
                    if (ctrl is PictureBox pb)
                    {
                        pb.Left = Math.Max(15, (w - pb.Width) / 2);
                    }
                }
            };

            // VSTO CustomTaskPane uses Dock=Fill – ordering must be: Fill first, Top panels after
            this.Controls.Add(pnlImage);    // Fill – added first
            this.Controls.Add(pnlSelector);  // Top second
            this.Controls.Add(pnlHeader);    // Top third (all Top panels stack downward in z-order)
        }
        // ── Interactive Logic ──────────────────────────────────────────────────
        private void CboSamples_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Returns on -1, which the combo reports when nothing is selected, and on any index
            // past the list.
            if (cboSamples.SelectedIndex < 0 || cboSamples.SelectedIndex >= _samples.Count) return;
            SampleEntry item = _samples[cboSamples.SelectedIndex];
            // The preview is rebuilt at the current _zoomLevel, so the zoom carries over from one
            // sample to the next.
            LoadPreviewImage(item);
        }

        /// <summary>
        /// Tries four ways in turn to find the folder holding this assembly, and each way is
        /// wrapped so that a failure falls through to the next instead of throwing.
        /// </summary>
        private static string GetDllDirectory()
        {
            // Method 1: Assembly.Location
            try
            {
                string asmLoc = Assembly.GetExecutingAssembly().Location;
                // An empty Location, or one that names no existing file, skips to the next method.
                if (!string.IsNullOrEmpty(asmLoc) && File.Exists(asmLoc))
                    return Path.GetDirectoryName(asmLoc);
            }
            catch { }

            // Method 2: Assembly.CodeBase with UriBuilder
            try
            {
                // CodeBase is a URI rather than a path, so it goes through UriBuilder and
                // unescaping; for example, %20 in the URI becomes a space in the path before the
                // existence check.
                string codeBase = Assembly.GetExecutingAssembly().CodeBase;
                if (!string.IsNullOrEmpty(codeBase))
                {
                    var uriBuilder = new UriBuilder(codeBase);
                    string path = Uri.UnescapeDataString(uriBuilder.Path);
                    if (File.Exists(path))
                        return Path.GetDirectoryName(path);
                }
            }
            catch { }

            // Method 3: Scan HKCU registry entries pointing to our installed DLL
            try
            {
                // Scans every subkey of an HKCU key, reads one value from a child key of each, and
                // accepts the first value that contains either of two strings, ignoring case, and
                // that resolves to an existing file.
                using (RegistryKey hkcuProducts = Registry.CurrentUser.OpenSubKey(
                    DocumentStrings.LocalizedStrings.aTZ()))
                {
                    if (hkcuProducts != null)
                    {
                        foreach (string id in hkcuProducts.GetSubKeyNames())
                        {
                            using (RegistryKey p = hkcuProducts.OpenSubKey(id + DocumentStrings.LocalizedStrings.uk()))
                            {
                                if (p != null)
                                {
                                    object path = p.GetValue(DocumentStrings.LocalizedStrings.uL());
                                    if (path != null)
                                    {
                                        string s = path.ToString();
                                        if (s.IndexOf(DocumentStrings.LocalizedStrings.aTz(), StringComparison.OrdinalIgnoreCase) >= 0 ||
                                            s.IndexOf(DocumentStrings.LocalizedStrings.aRq(), StringComparison.OrdinalIgnoreCase) >= 0)
                                        {
                                            // The registry value is treated as a URI in the same
                                            // way as CodeBase, so escaped characters are decoded
                                            // before File.Exists.
                                            var uriBuilder = new UriBuilder(s);
                                            string actual = Uri.UnescapeDataString(uriBuilder.Path);
                                            if (File.Exists(actual))
                                                return Path.GetDirectoryName(actual);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch { }

            // Method 4: AppDomain base directory fallback
            return AppDomain.CurrentDomain.BaseDirectory;
        }

        /// <summary>
        /// Builds an ordered list of candidate folders and returns the first file that matches, so
        /// earlier folders win. The order is the saved registry folder and two subfolders of it,
        /// then roaming AppData, then variants of the assembly folder, then local AppData, then
        /// three fixed entries, then the AppDomain base directory. Returns null if nothing matches.
        /// </summary>
        private string GetPdfPath(string fileName)
        {
            // GetDllDirectory runs its full fallback chain, including the registry scan, on every
            // call to this method.
            string dllDir = GetDllDirectory();

            string userAppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            string userLocalAppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

            List<string> searchPaths = new List<string>();
            // 1. Check user saved path in registry
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(DocumentStrings.LocalizedStrings.aqh()))
                {
                    if (key != null)
                    {
                        object path = key.GetValue(DocumentStrings.LocalizedStrings.atA());
                        // A saved folder that no longer exists is ignored, so a stale registry
                        // value does not break the search.
                        if (path != null && Directory.Exists(path.ToString()))
                        {
                            searchPaths.Add(path.ToString());
                            // Subfolders under the saved folder are added after the folder itself,
                            // so a file directly in the picked folder is found first.
                            searchPaths.Add(Path.Combine(path.ToString(), DocumentStrings.LocalizedStrings.ata()));
                            searchPaths.Add(Path.Combine(path.ToString(), DocumentStrings.LocalizedStrings.atB()));
                        }
                    }
                }
            }
            catch { }

            if (!string.IsNullOrEmpty(userAppDataPath))
            {
                searchPaths.Add(Path.Combine(userAppDataPath, DocumentStrings.LocalizedStrings.aRq(), DocumentStrings.LocalizedStrings.ata()));
                searchPaths.Add(Path.Combine(userAppDataPath, DocumentStrings.LocalizedStrings.aRq(), DocumentStrings.LocalizedStrings.atB()));
                searchPaths.Add(Path.Combine(userAppDataPath, DocumentStrings.LocalizedStrings.atb(), DocumentStrings.LocalizedStrings.ata()));
                searchPaths.Add(Path.Combine(userAppDataPath, DocumentStrings.LocalizedStrings.atb(), DocumentStrings.LocalizedStrings.atB()));
            }

            if (!string.IsNullOrEmpty(dllDir))
            {
                searchPaths.Add(Path.Combine(dllDir, DocumentStrings.LocalizedStrings.ata()));
                searchPaths.Add(Path.Combine(dllDir, DocumentStrings.LocalizedStrings.atB()));
                searchPaths.Add(Path.Combine(dllDir, DocumentStrings.LocalizedStrings.atC(), DocumentStrings.LocalizedStrings.ata()));
                searchPaths.Add(Path.Combine(dllDir, DocumentStrings.LocalizedStrings.atC(), DocumentStrings.LocalizedStrings.atB()));
                searchPaths.Add(Path.Combine(dllDir, DocumentStrings.LocalizedStrings.atc(), DocumentStrings.LocalizedStrings.ata()));
                searchPaths.Add(Path.Combine(dllDir, DocumentStrings.LocalizedStrings.atc(), DocumentStrings.LocalizedStrings.atB()));
                searchPaths.Add(Path.Combine(dllDir, DocumentStrings.LocalizedStrings.uH(), DocumentStrings.LocalizedStrings.ata()));
                searchPaths.Add(Path.Combine(dllDir, DocumentStrings.LocalizedStrings.uH(), DocumentStrings.LocalizedStrings.atB()));
                searchPaths.Add(Path.Combine(dllDir, DocumentStrings.LocalizedStrings.atc(), DocumentStrings.LocalizedStrings.uH(), DocumentStrings.LocalizedStrings.ata()));
                searchPaths.Add(Path.Combine(dllDir, DocumentStrings.LocalizedStrings.atc(), DocumentStrings.LocalizedStrings.uH(), DocumentStrings.LocalizedStrings.atB()));
                searchPaths.Add(dllDir);
            }

            if (!string.IsNullOrEmpty(userLocalAppDataPath))
            {
                searchPaths.Add(Path.Combine(userLocalAppDataPath, DocumentStrings.LocalizedStrings.aRq(), DocumentStrings.LocalizedStrings.ata()));
                searchPaths.Add(Path.Combine(userLocalAppDataPath, DocumentStrings.LocalizedStrings.aRq(), DocumentStrings.LocalizedStrings.atB()));
                searchPaths.Add(Path.Combine(userLocalAppDataPath, DocumentStrings.LocalizedStrings.atb(), DocumentStrings.LocalizedStrings.ata()));
                searchPaths.Add(Path.Combine(userLocalAppDataPath, DocumentStrings.LocalizedStrings.atb(), DocumentStrings.LocalizedStrings.atB()));
            }

            // 2. Common shared locations and relative fallbacks
            searchPaths.Add(DocumentStrings.LocalizedStrings.atD());
            searchPaths.Add(DocumentStrings.LocalizedStrings.atd());
            searchPaths.Add(DocumentStrings.LocalizedStrings.atE());
            // Each base-directory candidate is added in its own try, so a failure there leaves
            // that entry out and the others still go in.
            try { searchPaths.Add(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, DocumentStrings.LocalizedStrings.ata())); } catch { }
            try { searchPaths.Add(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, DocumentStrings.LocalizedStrings.atB())); } catch { }

            foreach (string folder in searchPaths)
            {
                try
                {
                    // Folders that don't exist are skipped, and any exception for one folder, such
                    // as access denied, is swallowed so the search moves on to the next.
                    if (Directory.Exists(folder))
                    {
                        string candidate = Path.Combine(folder, fileName);
                        if (File.Exists(candidate)) return candidate;

                        // The exact name is checked first. Otherwise, for a name of four or more
                        // characters, the first three characters plus a DocumentStrings pattern
                        // form a wildcard; for "ND30.pdf" the prefix would be "ND3". Shorter names
                        // take their prefix from DocumentStrings instead, and an empty result
                        // skips the wildcard search.
                        string prefix = fileName.Length >= 4 ? fileName.Substring(0, 3) : DocumentStrings.LocalizedStrings.A();
                        if (!string.IsNullOrEmpty(prefix))
                        {
                            string[] matches = Directory.GetFiles(folder, prefix + DocumentStrings.LocalizedStrings.ate());
                            // With several wildcard matches, the first entry Directory.GetFiles
                            // returns is used, and that order is not defined.
                            if (matches != null && matches.Length > 0) return matches[0];
                        }
                    }
                }
                catch { }
            }
            // Callers must handle null, and BtnOpenPdf_Click then falls back to the embedded PDF.
            return null;
        }

        /// <summary>
        /// Uses the same folder order as GetPdfPath, but each candidate has one more
        /// DocumentStrings subfolder appended. It returns the image files from the first folder
        /// with any hit and returns an empty list, never null, when nothing is found.
        /// </summary>
        private List<string> GetPreviewImagePaths(string pdfFileName)
        {
            List<string> pathsFound = new List<string>();
            // The extension is dropped so the image suffixes attach to the bare name; for example,
            // "ND30.pdf" becomes "ND30".
            string nameWithoutExt = Path.GetFileNameWithoutExtension(pdfFileName);

            string dllDir = GetDllDirectory();
            string userAppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            string userLocalAppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

            List<string> searchDirs = new List<string>();
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(DocumentStrings.LocalizedStrings.aqh()))
                {
                    if (key != null)
                    {
                        object path = key.GetValue(DocumentStrings.LocalizedStrings.atA());
                        if (path != null && Directory.Exists(path.ToString()))
                        {
                            searchDirs.Add(Path.Combine(path.ToString(), DocumentStrings.LocalizedStrings.atF()));
                            searchDirs.Add(Path.Combine(path.ToString(), DocumentStrings.LocalizedStrings.ata(), DocumentStrings.LocalizedStrings.atF()));
                            searchDirs.Add(Path.Combine(path.ToString(), DocumentStrings.LocalizedStrings.atB(), DocumentStrings.LocalizedStrings.atF()));
                        }
                    }
                }
            }
            catch { }

            if (!string.IsNullOrEmpty(userAppDataPath))
            {
                searchDirs.Add(Path.Combine(userAppDataPath, DocumentStrings.LocalizedStrings.aRq(), DocumentStrings.LocalizedStrings.ata(), DocumentStrings.LocalizedStrings.atF()));
                searchDirs.Add(Path.Combine(userAppDataPath, DocumentStrings.LocalizedStrings.aRq(), DocumentStrings.LocalizedStrings.atB(), DocumentStrings.LocalizedStrings.atF()));
                searchDirs.Add(Path.Combine(userAppDataPath, DocumentStrings.LocalizedStrings.atb(), DocumentStrings.LocalizedStrings.ata(), DocumentStrings.LocalizedStrings.atF()));
                searchDirs.Add(Path.Combine(userAppDataPath, DocumentStrings.LocalizedStrings.atb(), DocumentStrings.LocalizedStrings.atB(), DocumentStrings.LocalizedStrings.atF()));
            }

            if (!string.IsNullOrEmpty(dllDir))
            {
                searchDirs.Add(Path.Combine(dllDir, DocumentStrings.LocalizedStrings.ata(), DocumentStrings.LocalizedStrings.atF()));
                searchDirs.Add(Path.Combine(dllDir, DocumentStrings.LocalizedStrings.atB(), DocumentStrings.LocalizedStrings.atF()));
                searchDirs.Add(Path.Combine(dllDir, DocumentStrings.LocalizedStrings.atC(), DocumentStrings.LocalizedStrings.ata(), DocumentStrings.LocalizedStrings.atF()));
                searchDirs.Add(Path.Combine(dllDir, DocumentStrings.LocalizedStrings.atC(), DocumentStrings.LocalizedStrings.atB(), DocumentStrings.LocalizedStrings.atF()));
                searchDirs.Add(Path.Combine(dllDir, DocumentStrings.LocalizedStrings.atc(), DocumentStrings.LocalizedStrings.ata(), DocumentStrings.LocalizedStrings.atF()));
                searchDirs.Add(Path.Combine(dllDir, DocumentStrings.LocalizedStrings.atc(), DocumentStrings.LocalizedStrings.atB(), DocumentStrings.LocalizedStrings.atF()));
                searchDirs.Add(Path.Combine(dllDir, DocumentStrings.LocalizedStrings.uH(), DocumentStrings.LocalizedStrings.ata(), DocumentStrings.LocalizedStrings.atF()));
                searchDirs.Add(Path.Combine(dllDir, DocumentStrings.LocalizedStrings.uH(), DocumentStrings.LocalizedStrings.atB(), DocumentStrings.LocalizedStrings.atF()));
                searchDirs.Add(Path.Combine(dllDir, DocumentStrings.LocalizedStrings.atc(), DocumentStrings.LocalizedStrings.uH(), DocumentStrings.LocalizedStrings.ata(), DocumentStrings.LocalizedStrings.atF()));
                searchDirs.Add(Path.Combine(dllDir, DocumentStrings.LocalizedStrings.atc(), DocumentStrings.LocalizedStrings.uH(), DocumentStrings.LocalizedStrings.atB(), DocumentStrings.LocalizedStrings.atF()));
                searchDirs.Add(Path.Combine(dllDir, DocumentStrings.LocalizedStrings.atF()));
            }

            if (!string.IsNullOrEmpty(userLocalAppDataPath))
            {
                searchDirs.Add(Path.Combine(userLocalAppDataPath, DocumentStrings.LocalizedStrings.aRq(), DocumentStrings.LocalizedStrings.ata(), DocumentStrings.LocalizedStrings.atF()));
                searchDirs.Add(Path.Combine(userLocalAppDataPath, DocumentStrings.LocalizedStrings.aRq(), DocumentStrings.LocalizedStrings.atB(), DocumentStrings.LocalizedStrings.atF()));
                searchDirs.Add(Path.Combine(userLocalAppDataPath, DocumentStrings.LocalizedStrings.atb(), DocumentStrings.LocalizedStrings.ata(), DocumentStrings.LocalizedStrings.atF()));
                searchDirs.Add(Path.Combine(userLocalAppDataPath, DocumentStrings.LocalizedStrings.atb(), DocumentStrings.LocalizedStrings.atB(), DocumentStrings.LocalizedStrings.atF()));
            }

            // Shared and relative paths
            searchDirs.Add(DocumentStrings.LocalizedStrings.atf());
            searchDirs.Add(DocumentStrings.LocalizedStrings.atG());
            searchDirs.Add(DocumentStrings.LocalizedStrings.atg());
            try { searchDirs.Add(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, DocumentStrings.LocalizedStrings.ata(), DocumentStrings.LocalizedStrings.atF())); } catch { }
            try { searchDirs.Add(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, DocumentStrings.LocalizedStrings.atB(), DocumentStrings.LocalizedStrings.atF())); } catch { }

            foreach (string dir in searchDirs)
            {
                try
                {
                    if (Directory.Exists(dir))
                    {
                        string mainPng = Path.Combine(dir, nameWithoutExt + DocumentStrings.LocalizedStrings.atH());
                        string pngPage1 = Path.Combine(dir, nameWithoutExt + DocumentStrings.LocalizedStrings.ath());
                        // When the first suffixed name exists, the second one is added only if it
                        // also exists, and the search stops at this folder either way.
                        if (File.Exists(mainPng))
                        {
                            pathsFound.Add(mainPng);
                            if (File.Exists(pngPage1)) pathsFound.Add(pngPage1);
                            return pathsFound;
                        }

                        string jpgPage1 = Path.Combine(dir, nameWithoutExt + DocumentStrings.LocalizedStrings.atI());
                        // The third suffixed name is checked only when the first is missing, and
                        // it yields a single image.
                        if (File.Exists(jpgPage1))
                        {
                            pathsFound.Add(jpgPage1);
                            return pathsFound;
                        }

                        // Uses the same three-character prefix rule as GetPdfPath, but here every
                        // wildcard match is returned, so one sample can show several pages in
                        // GetFiles order.
                        string prefix = nameWithoutExt.Length >= 4 ? nameWithoutExt.Substring(0, 3) : DocumentStrings.LocalizedStrings.A();
                        if (!string.IsNullOrEmpty(prefix))
                        {
                            string[] anyMatch = Directory.GetFiles(dir, prefix + DocumentStrings.LocalizedStrings.ati());
                            if (anyMatch != null && anyMatch.Length > 0)
                            {
                                foreach (string f in anyMatch) pathsFound.Add(f);
                                return pathsFound;
                            }
                        }
                    }
                }
                catch { }
            }

            return pathsFound;
        }

        /// <summary>
        /// Returns new bitmaps that the caller owns; embedded resources are tried first, and the
        /// disk search runs only when none of them decodes.
        /// </summary>
        private List<Image> LoadImagesForSample(SampleEntry item)
        {
            List<Image> images = new List<Image>();

            // 1. Load from embedded IMAGE resources
            if (item.ImageResources != null && item.ImageResources.Length > 0)
            {
                Assembly asm = Assembly.GetExecutingAssembly();
                foreach (string resName in item.ImageResources)
                {
                    try
                    {
                        using (Stream stream = asm.GetManifestResourceStream(resName))
                        {
                            if (stream != null)
                            {
                                byte[] buffer = new byte[stream.Length];
                                stream.Read(buffer, 0, buffer.Length);
                                using (MemoryStream ms = new MemoryStream(buffer))
                                {
                                    // The pixels are copied into a new Bitmap, so the returned
                                    // image no longer depends on the MemoryStream, which GDI+
                                    // otherwise needs open for as long as an image loaded from a
                                    // stream is in use.
                                    using (Image img = Image.FromStream(ms))
                                    {
                                        images.Add(new Bitmap(img));
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // Ignore and continue trying other image resources
                    }
                }
            }

            // 2. Fallback to physical files on disk
            if (images.Count == 0)
            {
                // Passing the PDF file name is intended, because GetPreviewImagePaths strips the
                // extension itself.
                List<string> imgPaths = GetPreviewImagePaths(item.FileName);
                if (imgPaths != null)
                {
                    foreach (string path in imgPaths)
                    {
                        if (File.Exists(path))
                        {
                            try
                            {
                                // Reading the bytes up front and decoding from memory keeps the
                                // file from staying locked while the preview is shown.
                                byte[] bytes = File.ReadAllBytes(path);
                                using (MemoryStream ms = new MemoryStream(bytes))
                                using (Image img = Image.FromStream(ms))
                                {
                                    images.Add(new Bitmap(img));
                                }
                            }
                            catch (Exception)
                            {
                                // Skip corrupt file
                            }
                        }
                    }
                }
            }

            // These bitmaps are handed to PictureBoxes, and the next LoadPreviewImage call
            // disposes them.
            return images;
        }

        /// <summary>
        /// Disposes the previous bitmaps, clears the panel, loads images for the entry and stacks
        /// one PictureBox per image. Errors for a single image skip only that page, and an error
        /// anywhere else leaves the panel as far as it got.
        /// </summary>
        private void LoadPreviewImage(SampleEntry item)
        {
            try
            {
                // Clear existing cards and release bitmaps
                foreach (Control ctrl in pnlImage.Controls)
                {
                    // Each image is detached before it is disposed, so the PictureBox never tries
                    // to paint a disposed bitmap.
                    if (ctrl is PictureBox pb && pb.Image != null)
                    {
                        try
                        {
                            Image old = pb.Image;
                            pb.Image = null;
                            old.Dispose();
                        }
                        catch { }
                    }
                }
                pnlImage.Controls.Clear();

                List<Image> images = LoadImagesForSample(item);

                // When no image is found, a full-panel message label appears instead, and the zoom
                // settings have no effect.
                if (images == null || images.Count == 0)
                {
                    Label errLabel = new Label
                    {
                        Text = DocumentStrings.LocalizedStrings.atJ(),
                        ForeColor = Color.DimGray,
                        Font = new Font(DocumentStrings.LocalizedStrings.SF(), 10f, FontStyle.Italic),
                        TextAlign = ContentAlignment.MiddleCenter,
                        Dock = DockStyle.Fill
                    };
                    pnlImage.Controls.Add(errLabel);
                    return;
                }

                int currentY = 15;
                // Leaves 15 px on each side. A width under 300, as when the panel has not been
                // laid out yet and reports 0, falls back to 550.
                int targetWidth = pnlImage.ClientSize.Width - 30;
                if (targetWidth < 300) targetWidth = 550;

                for (int i = 0; i < images.Count; i++)
                {
                    try
                    {
                        Image src = images[i];
                        // For example, a 400 px client width gives a target of 370, and zooming in
                        // once to 1.15 draws pages 425 px wide, with a floor of 200 px.
                        int drawWidth = (int)(targetWidth * _zoomLevel);
                        if (drawWidth < 200) drawWidth = 200;
                        // The height keeps the source aspect ratio; for example, a 1240×1754 image
                        // drawn 370 wide is 1754×370/1240 ≈ 523 px tall.
                        int drawHeight = (int)((float)src.Height * drawWidth / src.Width);

                        // Centred horizontally with a 15 px minimum left edge; the panel's Resize
                        // handler applies the same rule later, and each box sits below the
                        // previous one.
                        PictureBox pbox = new PictureBox
                        {
                            Image = src,
                            SizeMode = PictureBoxSizeMode.Zoom,
                            Size = new Size(drawWidth, drawHeight),
                            Location = new Point(Math.Max(15, (pnlImage.ClientSize.Width - drawWidth) / 2), currentY),
                            BorderStyle = BorderStyle.FixedSingle,
                            BackColor = Color.White
                        };

                        pnlImage.Controls.Add(pbox);
                        // The running Y keeps pages stacked top to bottom, and AutoScroll lets the
                        // panel scroll through a tall stack.
                        currentY += drawHeight + 25; // Spacing between pages
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Gives every toolbar button except Open PDF the same flat white style with a thin border.
        /// </summary>
        private Button CreateToolButton(string text)
        {
            Button btn = new Button
            {
                Text = text,
                Font = new Font(DocumentStrings.LocalizedStrings.SF(), 9f, FontStyle.Regular),
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                Height = 28,
                Padding = new Padding(6, 0, 6, 0),
                BackColor = Color.White,
                ForeColor = Color.FromArgb(30, 30, 30),
                FlatStyle = FlatStyle.Flat,
                Cursor = Cursors.Hand,
                Margin = new Padding(0, 0, 4, 0),
                UseVisualStyleBackColor = false
            };
            btn.FlatAppearance.BorderColor = Color.FromArgb(190, 200, 215);
            btn.FlatAppearance.BorderSize = 1;
            return btn;
        }

        /// <summary>
        /// Each step is 0.15, so four zoom-out steps from 1.0 reach the 0.4 floor and ten zoom-in
        /// steps reach the 2.5 ceiling; the clamps also absorb float rounding at the limits.
        /// </summary>
        private void AdjustZoom(float delta)
        {
            _zoomLevel += delta;
            if (_zoomLevel < 0.4f) _zoomLevel = 0.4f;
            if (_zoomLevel > 2.5f) _zoomLevel = 2.5f;
            if (cboSamples.SelectedIndex >= 0)
            {
                // The preview is rebuilt, which decodes the images again, rather than resizing the
                // existing boxes.
                LoadPreviewImage(_samples[cboSamples.SelectedIndex]);
            }
        }

        private void FitToWidth()
        {
            // A zoom of 1 means the page fills the panel width minus its 30 px margins.
            _zoomLevel = 1.0f;
            if (cboSamples.SelectedIndex >= 0)
            {
                LoadPreviewImage(_samples[cboSamples.SelectedIndex]);
            }
        }

        /// <summary>
        /// Opens the selected sample's PDF by trying three sources in order: a file on disk, the
        /// embedded resource written to a temp folder, and then a file the user picks. Any
        /// exception is shown in a warning box.
        /// </summary>
        private void BtnOpenPdf_Click(object sender, EventArgs e)
        {
            if (cboSamples.SelectedIndex < 0 || cboSamples.SelectedIndex >= _samples.Count) return;
            SampleEntry item = _samples[cboSamples.SelectedIndex];

            try
            {
                // 1. Check if physical file exists on disk
                string path = GetPdfPath(item.FileName);
                if (!string.IsNullOrEmpty(path) && File.Exists(path))
                {
                    // Shell execution hands the file to whatever program the system has registered
                    // for it.
                    ProcessStartInfo psi = new ProcessStartInfo(path);
                    psi.UseShellExecute = true;
                    Process.Start(psi);
                    return;
                }

                // 2. Load embedded PDF from resources into temp dir and open
                if (!string.IsNullOrEmpty(item.ResourceName))
                {
                    Assembly asm = Assembly.GetExecutingAssembly();
                    using (Stream stream = asm.GetManifestResourceStream(item.ResourceName))
                    {
                        if (stream != null)
                        {
                            // Creates the temp folder on demand, and the extracted file keeps the
                            // sample's own file name.
                            string tempDir = Path.Combine(Path.GetTempPath(), DocumentStrings.LocalizedStrings.atj());
                            if (!Directory.Exists(tempDir)) Directory.CreateDirectory(tempDir);
                            string tempPath = Path.Combine(tempDir, item.FileName);
                            try
                            {
                                // The file is rewritten only when it is missing or its size
                                // differs from the resource, so repeat opens reuse the extracted
                                // copy.
                                if (!File.Exists(tempPath) || new FileInfo(tempPath).Length != stream.Length)
                                {
                                    byte[] buffer = new byte[stream.Length];
                                    stream.Read(buffer, 0, buffer.Length);
                                    File.WriteAllBytes(tempPath, buffer);
                                }
                            }
                            catch { }

                            // The open is attempted even if the write above failed, because that
                            // exception was swallowed.
                            ProcessStartInfo psi = new ProcessStartInfo(tempPath);
                            psi.UseShellExecute = true;
                            Process.Start(psi);
                            return;
                        }
                    }
                }

                // 3. Physical file missing and not embedded - ask user to locate it
                string msg = string.Format(DocumentStrings.LocalizedStrings.atK(), item.FileName);
                // Reached only when no disk file and no embedded resource were found; answering No
                // ends the handler silently.
                if (MessageBox.Show(msg, DocumentStrings.LocalizedStrings.atk(), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    using (OpenFileDialog ofd = new OpenFileDialog())
                    {
                        ofd.Title = DocumentStrings.LocalizedStrings.atL() + item.FileName;
                        ofd.Filter = DocumentStrings.LocalizedStrings.atl();
                        // The expected file name is pre-filled to help the user find the right
                        // file.
                        ofd.FileName = item.FileName;

                        if (ofd.ShowDialog() == DialogResult.OK)
                        {
                            if (File.Exists(ofd.FileName))
                            {
                                // Save this folder path to registry so later lookups find it
                                try
                                {
                                    // The picked folder goes into the same key and value that
                                    // GetPdfPath and GetPreviewImagePaths read first, so later
                                    // lookups, including preview images in its subfolders, find
                                    // files there.
                                    string pickedFolder = Path.GetDirectoryName(ofd.FileName);
                                    using (RegistryKey key = Registry.CurrentUser.CreateSubKey(
                                        DocumentStrings.LocalizedStrings.aqh()))
                                    {
                                        if (key != null)
                                        {
                                            key.SetValue(DocumentStrings.LocalizedStrings.atA(), pickedFolder);
                                        }
                                    }
                                }
                                catch { }

                                ProcessStartInfo psi = new ProcessStartInfo(ofd.FileName);
                                psi.UseShellExecute = true;
                                Process.Start(psi);
                                return;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors from any of the three steps, including a failed process start, end up
                // here and are shown with their message.
                MessageBox.Show(DocumentStrings.LocalizedStrings.atM() + ex.Message, 
                                DocumentStrings.LocalizedStrings.mu(), 
                                MessageBoxButtons.OK, 
                                MessageBoxIcon.Warning);
            }
        }
    }
}
