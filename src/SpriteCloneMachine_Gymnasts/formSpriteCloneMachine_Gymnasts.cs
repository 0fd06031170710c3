/*
 * Runs a small black control panel that creates and drives a crowd of gymnast windows, all built
 * from one sprite loaded from gymnast.sp3 and held in static fields. The constructor lays out the
 * panel, builds a progress window, loads the sprite, creates a loading gymnast plus one more,
 * builds the context menu and starts a 50 ms timer. On each tick, Animate removes gymnasts whose
 * state is quit and lets the rest draw their next frame. Adding creates gymnast windows at once.
 * Subtracting only sets chosen gymnasts to wrap_it_up, and they leave the list on a later tick,
 * once their state has become quit. The panel disposes itself when the list is empty or when any
 * gymnast has been disposed.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using PerPixelForm;

namespace SpriteCloneMachine_Gymnasts {
    public class formSpriteCloneMachine_Gymnasts : System.Windows.Forms.Form {
// Fields .............................................................................
		public static formSpriteCloneMachine_Gymnasts instance;
		public const string conSourceImage_Extension = ".bmp";
		public const string conRotatedImage_Extension = ".rot";
		public const string conLimbName_FieldDeliminator = "~";
		private System.Windows.Forms.ContextMenu cmuContextMenu = new System.Windows.Forms.ContextMenu();
		private System.Windows.Forms.MenuItem mnuQuit = new System.Windows.Forms.MenuItem();
		private System.Windows.Forms.MenuItem mnuAddGymnasts = new System.Windows.Forms.MenuItem();
		private System.Windows.Forms.MenuItem mnuSubGymnasts = new System.Windows.Forms.MenuItem();
		private System.Windows.Forms.MenuItem mnuToggleRamCache = new System.Windows.Forms.MenuItem();
		private System.Windows.Forms.MenuItem mnuToggle_TopMost = new System.Windows.Forms.MenuItem();
		/// <summary>
		/// A separate top-most window shown while gymnasts are being added. Its title bar text
		/// doubles as the dotted progress text that Probar_Animate grows.
		/// </summary>
		public System.Windows.Forms.Form frmProgressBar = new Form();
		public System.Windows.Forms.ProgressBar proBar = new ProgressBar();
		private classMath3.classRandom cRND = new classMath3.classRandom();
		private System.Windows.Forms.Timer tmrAnimate = new System.Windows.Forms.Timer();
		/// <summary>
		/// Holds every live gymnast window, including the loading one. Animate walks this list in
		/// order, and SubGymnast picks its targets from it.
		/// </summary>
		public System.Collections.Generic.List<formGymnast> lstGymnasts = new System.Collections.Generic.List<formGymnast>();
		private SpriteEditor_2017.classSpriteMaker cSpriteMaker = new SpriteEditor_2017.classSpriteMaker();
        private System.Windows.Forms.TextBox txtInfo = new TextBox();
        private System.Windows.Forms.Label lblHeading = new System.Windows.Forms.Label();
        private System.Windows.Forms.Panel pnlAddSub = new System.Windows.Forms.Panel();
        private System.Windows.Forms.NumericUpDown nudAddSub = new NumericUpDown();
        private System.Windows.Forms.Label lblAdd = new Label();
        private System.Windows.Forms.Label lblSub = new Label();
// Fields
		public static SpriteEditor_2017.classSprite cSprite;
		/// <summary>
		/// This gymnast is created with the extra true argument and is also the first entry in
		/// lstGymnasts.
		/// </summary>
		public static formGymnast frmGymnastLoading;
//Variables ---------------------------------------------------------------------------------
		private int intMax = 0;
		/// <summary>
		/// Starts at the default DateTime, so the first call to Probar_Animate always finds more
		/// than 50 ms elapsed and animates.
		/// </summary>
		private DateTime dtLastAnimate = new DateTime();
		/// <summary>
		/// Set by the first activation or showing, so the initial size and position are applied
		/// once.
		/// </summary>
		private bool bolInit = false;
// Methods .............................................................................
		public formSpriteCloneMachine_Gymnasts() {
			instance = this;
			InitializeComponent();
			Disposed += FormSpriteCloneMachine_Gymnasts_Disposed;
			SizeChanged += FormSpriteCloneMachine_Gymnasts_SizeChanged;

            pnlAddSub.Dock = DockStyle.Fill;
            // The chained assignment turns the panel, its labels, the text box and the form itself
            // black.
            pnlAddSub.BackColor = lblSub.BackColor = lblAdd.BackColor = lblHeading.BackColor = txtInfo.BackColor = BackColor = Color.Black;
            pnlAddSub.ForeColor = lblSub.ForeColor = lblAdd.ForeColor = lblHeading.ForeColor = txtInfo.ForeColor = ForeColor = Color.White;

			pnlAddSub.Controls.Add(lblSub);
			lblSub.AutoSize = true;
			lblSub.Text = "Sub";
			lblSub.Left = 0;
			lblSub.Top= 0;
			lblSub.MouseEnter += lbl_MouseEnter;
			lblSub.MouseLeave += lbl_MouseLeave;
			lblSub.Click += LblSub_Click;

			pnlAddSub.Controls.Add(nudAddSub);
			nudAddSub.Minimum = 1;
			nudAddSub.Maximum = 10;
			nudAddSub.Value = 5;
			nudAddSub.Width = 35;
			nudAddSub.Top = lblSub.Top;
			nudAddSub.Left = lblSub.Right;

			pnlAddSub.Controls.Add(lblAdd);
			lblAdd.AutoSize = true;
			lblAdd.Text = "Add";
			lblAdd.MouseEnter += lbl_MouseEnter;
			lblAdd.MouseLeave += lbl_MouseLeave;
			lblAdd.Click += LblAdd_Click;
			lblAdd.Top = nudAddSub.Top;
			lblAdd.Left = nudAddSub.Right;
			Controls.Add(pnlAddSub);
			// Sizes the panel to enclose the three controls just placed side by side.
			pnlAddSub.Width = lblAdd.Right;
			pnlAddSub.Height = nudAddSub.Bottom;

			Controls.Add(lblHeading);
			lblHeading.Text = "Gymnasts";
			lblHeading.AutoSize = true;
			lblHeading.Top = 0;
			lblHeading.Left = 0;

			Controls.Add(txtInfo);
			txtInfo.Multiline = true;
			txtInfo.Font = new Font("courier", 8, FontStyle.Regular);
			txtInfo.Enabled = false;
			txtInfo.Height = 50;
			txtInfo.Width = pnlAddSub.Width;
			txtInfo.Top = lblHeading.Bottom;
			txtInfo.Left = 0;
			pnlAddSub.Location = new Point(txtInfo.Left,txtInfo.Bottom);
// Create progress bar
			frmProgressBar.ControlBox = false;
			frmProgressBar.MaximizeBox = false;
			frmProgressBar.MinimizeBox = false;
			frmProgressBar.Controls.Add(proBar);
			proBar.Dock = DockStyle.Fill;
			// This starting width is replaced before the window is shown, by the 200 set after
			// loading and the 300 set in the VisibleChanged handler.
			frmProgressBar.Width = (int)(Screen.PrimaryScreen.WorkingArea.Width * 0.9);
			frmProgressBar.Height = 25;
			frmProgressBar.TopMost = true;
			frmProgressBar.Visible = false;
			frmProgressBar.VisibleChanged += FrmProgressBar_VisibleChanged;
// Load base sprite
			string strDir = System.IO.Directory.GetCurrentDirectory();
			// A match at index 0 is ignored, because only a positive index trims. For a directory
			// such as X\bin\Debug the path becomes X\, so gymnast.sp3 is looked for in the project
			// folder rather than beside the executable.
			int intInDebugSubDir = strDir.IndexOf("bin\\Debug");
			if(intInDebugSubDir > 0) strDir = strDir.Substring(0, intInDebugSubDir);
			cSprite = cSpriteMaker.Load(System.IO.Path.Combine(strDir, "gymnast.sp3"));
			// Added to the list first, so the loading gymnast is animated and removed like any
			// other.
			frmGymnastLoading = new formGymnast(ref cSprite, true);
			lstGymnasts.Add(frmGymnastLoading);
			formGymnast.classUniform.loadImages();

			frmProgressBar.Width = 200;
			// Creates one more gymnast, so the list holds two when the timer starts.
			intMax = 1;
			AddGymnast(intMax);
			frmProgressBar.Hide();

			tmrAnimate.Interval = 50;
			tmrAnimate.Tick += TmrAnimate_Tick;
			cSprite.UseRamCache = false;

			mnuAddGymnasts.Text = "Add Gymnasts";
			mnuAddGymnasts.Click += MnuAddGymnasts_Click;
			cmuContextMenu.MenuItems.Add(mnuAddGymnasts);

			mnuSubGymnasts.Text = "Sub Gymnasts";
			mnuSubGymnasts.Click += MnuSubGymnasts_Click;
			cmuContextMenu.MenuItems.Add(mnuSubGymnasts);

			mnuToggle_TopMost.Text = "Toggle TopMost";
			mnuToggle_TopMost.Click += MnuToggle_TopMost_Click;
			cmuContextMenu.MenuItems.Add(mnuToggle_TopMost);

			mnuToggleRamCache.Text = "Toggle RAM Cache";
			mnuToggleRamCache.Click += MnuToggleRamCache_Click;
			cmuContextMenu.MenuItems.Add(mnuToggleRamCache);

			mnuQuit.Text = "Quit";
			mnuQuit.Click += MnuQuit_Click;
			cmuContextMenu.MenuItems.Add(mnuQuit);

			Text = "Gymnasts";
			ContextMenu = cmuContextMenu;

			Activated += FormSpriteCloneMachine_Gymnasts_Activated;
			// Being shown does the same, where activation comes later or never.
			VisibleChanged += FormSpriteCloneMachine_Gymnasts_Activated;
			// The timer starts only after the list, the menu and the event handlers are all in
			// place.
			tmrAnimate.Enabled = true;
		}
        /// <summary>
        /// Spreads the three add/sub controls across the width with equal gaps. For a width of 300
        /// and controls that are 120 wide in total, each gap is (300-120)/4 = 45. The text box then
        /// fills the space below them, and its font is chosen by the loop that follows.
        /// </summary>
        private void FormSpriteCloneMachine_Gymnasts_SizeChanged(object sender, EventArgs e) {
			int intTotalWidth = lblSub.Width + lblAdd.Width + nudAddSub.Width;
			int intOverhangEach = (Width - intTotalWidth) / 4;
			lblSub.Left = intOverhangEach;
			nudAddSub.Left = lblSub.Right + intOverhangEach;
			lblAdd.Left = nudAddSub.Right + intOverhangEach;

			txtInfo.BackColor = Color.Black;
			txtInfo.ForeColor = Color.White;
			txtInfo.Left = 0;
			txtInfo.Top = nudAddSub.Bottom;
			txtInfo.Width = Width - 18;
			txtInfo.Height = Height - 40 - txtInfo.Top;
			txtInfo.BringToFront();

			int intIndex = -1;
			int[] intsFontSize = new int[] { 8, 9, 10, 11, 12, 14, 16 ,18, 20, 22, 24, 26, 28, 36, 48, 72 };
			string strFontName = "Ink Free";
			Size cSize = new Size();
			// Tries each size in turn in bold italic until the text no longer fits the width or
			// the height, or the last size is reached. The size one step below is then used: if 8
			// and 9 fit but 10 does not, the index ends at 2 and 9 is used; if even 8 fails, 8 is
			// used; if every size fits, the loop stops at 72 and 48 is used.
			do {
				intIndex++;
				cSize = TextRenderer.MeasureText(txtInfo.Text, new Font(strFontName, intsFontSize[intIndex], FontStyle.Bold | FontStyle.Italic));
			} while (cSize.Width < txtInfo.Width && cSize.Height < txtInfo.Height && intIndex < intsFontSize.Length - 1);
			txtInfo.Font = new Font(strFontName, intsFontSize[(intIndex > 0) ? intIndex - 1 : 0], FontStyle.Regular);

        }

        private void FormSpriteCloneMachine_Gymnasts_Disposed(object sender, EventArgs e) {
        }

        /// <summary>
        /// The labels add or remove the count in the up-down box, from 1 to 10, while the menu
        /// items use 1.
        /// </summary>
        private void LblSub_Click(object sender, EventArgs e) {
			SubGymnast((int)nudAddSub.Value);
        }
        private void LblAdd_Click(object sender, EventArgs e) {
			AddGymnast((int)nudAddSub.Value);
        }
        private void lbl_MouseLeave(object sender, EventArgs e) {
			Label lbl = (Label)sender;
			lbl.BackColor = pnlAddSub.BackColor;
			lbl.ForeColor = pnlAddSub.ForeColor;
			lbl.Refresh();
        }

        /// <summary>
        /// Hovering swaps the panel's colours on the label; MouseLeave restores them from the
        /// panel.
        /// </summary>
        private void lbl_MouseEnter(object sender, EventArgs e) {
			Label lbl = (Label)sender;
			lbl.BackColor = pnlAddSub.ForeColor;
			lbl.ForeColor = pnlAddSub.BackColor;
		}

		private void FormSpriteCloneMachine_Gymnasts_LocationChanged(object sender, EventArgs e) {
        }

        /// <summary>
        /// Whenever the progress window appears, it is moved to the top-left corner at a width of
        /// 300.
        /// </summary>
        private void FrmProgressBar_VisibleChanged(object sender, EventArgs e) {
			if(frmProgressBar.Visible) {
				frmProgressBar.Top = 10;
				frmProgressBar.Width = 300;
				frmProgressBar.Left = 10;
			}
        }
		/// <summary>
		/// Flips the flag on the shared sprite that the gymnasts were created from, then shows the
		/// new state.
		/// </summary>
		public void ToggleUserRamCache() {
			cSprite.UseRamCache = !cSprite.UseRamCache;
			updateInfo();
		}
		private void updateInfo() {
			// Produces two lines, for example "RAM Cache :Off" and "Gymnasts : 2". The Refresh
			// calls repaint at once, because this runs inside loops on the UI thread.
			txtInfo.Text = "RAM Cache :" + (cSprite.UseRamCache ? "On" : "Off") + "\r\nGymnasts : " + lstGymnasts.Count.ToString();
			txtInfo.Refresh();
			Refresh();
		}
        public void Probar_Animate_Event(object sender, EventArgs e) {
			Probar_Animate();
        }
		/// <summary>
		/// DateTime ticks are 100 ns, so 500000 ticks lets Animate run at most once per 50 ms, the
		/// same as the timer interval. The title's dots are then counted by removing them and grown
		/// by one, wrapping modulo 25: "adding Gymnast(0)..." becomes four dots, and 24 dots become
		/// none.
		/// </summary>
		public void Probar_Animate() {
			string text = frmProgressBar.Text;
			DateTime dtNow = DateTime.Now;
			long intTicks = dtNow.Ticks - dtLastAnimate.Ticks;
			if(intTicks > 500000) {
				Animate();
				dtLastAnimate = dtNow;
			}
			int intDots = text.Length;
			while(text.IndexOf(".") > 0) {
				text = text.Replace(".", "");
			}
			int intNumberOfDots = (intDots - text.Length + 1) % 25;
			frmProgressBar.Text = text + "".PadRight(intNumberOfDots, '.');
			frmProgressBar.Refresh();
		}
		/// <summary>
		/// The progress window stays up for the whole batch. Each new gymnast is built from the
		/// shared sprite, and the counter in the title starts at zero.
		/// </summary>
		public void AddGymnast(int intNum) {
			frmProgressBar.Show();
			for(int intNumber = 0; intNumber < intNum; intNumber++) {
				frmProgressBar.Text = "adding Gymnast(" + intNumber.ToString() + ")";
				formGymnast frmChild = new formGymnast(ref cSprite);
				lstGymnasts.Add(frmChild);
			}
			updateInfo();
			frmProgressBar.Hide();
		}
		public void SubGymnast(int intNumber) {
			bool bolDisallowed = true;
			// The count is capped at one less than the list size: with 3 gymnasts a request for 5
			// becomes 2, and with 1 gymnast it becomes 0, so the loop below finds nothing and the
			// method returns without change.
			if(intNumber >= lstGymnasts.Count) intNumber = lstGymnasts.Count - 1;
			int intAllowed = 0;
			// Counts how many of the first intNumber entries are not already leaving (exiting,
			// waving or wrap_it_up). If none is found, nothing is marked.
			for(int intIndex = 0; intIndex < intNumber && lstGymnasts.Count > 0; intIndex++) {
				formGymnast frm = lstGymnasts[intIndex];
				if(frm.FSM != formGymnast.enuGymast_FSM.exiting
				   && frm.FSM != formGymnast.enuGymast_FSM.waving
				   && frm.FSM != formGymnast.enuGymast_FSM.wrap_it_up) {
					bolDisallowed = false;
					intAllowed++;
				}
			}
			if(bolDisallowed) { return; }
			if(intNumber > intAllowed) intNumber = intAllowed;
			// Each pass starts from entry 0 and, while the chosen gymnast is already leaving,
			// draws random indices until it finds one that is not. Because intNumber is capped at
			// the count found above, enough such gymnasts exist for each pass. The chosen gymnast
			// is set to wrap_it_up, and Animate removes it later once its state is quit.
			for(int intIndex = 0; intIndex < intNumber && lstGymnasts.Count > 0; intIndex++) {
				formGymnast frm = lstGymnasts[0];
				while(frm.FSM == formGymnast.enuGymast_FSM.waving || frm.FSM == formGymnast.enuGymast_FSM.exiting || frm.FSM == formGymnast.enuGymast_FSM.wrap_it_up) {
					int intIndexToQuit = cRND.getInt(0, lstGymnasts.Count );
					frm = lstGymnasts[intIndexToQuit];
				}
				frm.FSM = formGymnast.enuGymast_FSM.wrap_it_up;
			}
			updateInfo();
		}
		private void FormSpriteCloneMachine_Gymnasts_Activated(object sender, EventArgs e) {
			// Runs only on the first activation or showing, so a size or position the user sets
			// later is kept.
			if(bolInit) return;
			bolInit = true;
			// Changing Size here raises SizeChanged, which lays out the panel again and picks the
			// text font.
			Size = new Size(300, 170);
			Top = 10;
			Left = 10;
			TopMost = true;
		}

		public void TmrAnimate_Tick(object sender, EventArgs e) {
			Animate();
		}

		public void Animate() {
			// The timer is stopped for the whole pass. Re-enabling it at the end restarts the 50
			// ms interval, so ticks are spaced from the end of each pass, and a pass that disposes
			// the panel leaves the timer stopped.
			tmrAnimate.Enabled = false;
			// The panel closes itself once no gymnasts remain, or one was closed, and stops there.
			if(lstGymnasts.Count == 0) { Dispose(); return; }
			for(int intIndex = 0;intIndex < lstGymnasts.Count; intIndex ++) {
		 		if(lstGymnasts[intIndex].IsDisposed) { Dispose(); return; }
				formGymnast frm = lstGymnasts[intIndex];
				// Removing an entry shifts the next one into intIndex, and that entry is animated
				// in this pass instead. With A, B, C and B quitting, C moves to index 1 and is
				// animated, then the loop ends. If the removed entry was the last one, the loop
				// breaks.
				if(frm.FSM == formGymnast.enuGymast_FSM.quit) {
					lstGymnasts.Remove(frm);
					frm.Hide();
					frm.Dispose();
					updateInfo();
					if(intIndex >= lstGymnasts.Count) break;
				}
				lstGymnasts[intIndex].Animate();
			}
			tmrAnimate.Enabled = true;
		}
        private void MnuToggle_TopMost_Click(object sender, EventArgs e) {
			// Flips a static flag read by the gymnast class; the panel's own TopMost is not
			// changed.
			formGymnast.bolTopMost = !formGymnast.bolTopMost;
        }

        /// <summary>
        /// Menu commands always add or remove a single gymnast, through the static instance.
        /// </summary>
        private void MnuSubGymnasts_Click(object sender, EventArgs e) {
			int intNum = 1;
			instance.SubGymnast(intNum);
        }

        private void MnuAddGymnasts_Click(object sender, EventArgs e) {
			int intNum = 1;
			instance.AddGymnast(intNum);
		}

		private void MnuToggleRamCache_Click(object sender, EventArgs e) {
			instance.ToggleUserRamCache();
        }


        private void MnuQuit_Click(object sender, EventArgs e) {
			instance.Dispose();
		}

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.SuspendLayout();
            // 
            // formSpriteCloneMachine_Gymnasts
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(800, 450);
            this.Name = "formSpriteCloneMachine_Gymnasts";
            this.Text = "Form1";
            this.ResumeLayout(false);

        }
		private System.ComponentModel.IContainer components = null;
        protected override void Dispose(bool disposing) {
            if(disposing) {
                if(components != null) {
                    components.Dispose();
                }
            }
			base.Dispose(disposing);
        }
		#endregion
    }
}
