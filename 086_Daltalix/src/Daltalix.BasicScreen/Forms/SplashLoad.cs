using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using System.ComponentModel;

namespace Daltalix
{
	/// <summary>
	/// Splash form that runs on its own thread; the static methods route each update onto that
	/// thread through Invoke on the single shared instance.
	/// </summary>
	public class SplashLoad : Form
	{
		#region Static members

		private delegate void DelegateCloseSplash();

		private delegate void DelegateSetProgress(int value);

		private delegate void DelegateSetCaption(string caption);

		private delegate void DelegateShowInfoDialog(string text);

		/// <summary>
		/// Cleared by each new instance and set when its Shown event fires, so callers can block
		/// until the form is on screen.
		/// </summary>
		static readonly ManualResetEvent ready = new ManualResetEvent(false);

		static readonly object _syncRoot = new object();

		/// <summary>
		/// Set by stick2 on the splash thread and cleared in Dispose, so static calls after closing
		/// do nothing.
		/// </summary>
		private static SplashLoad _splash = null;

		#endregion

		private Label labelCaption;

		private ProgressBar progressBar;

		private readonly DelegateSetCaption delegateSetCaption;

		private readonly DelegateCloseSplash delegateCloseSplash;

		private readonly DelegateSetProgress delegateSetProgress;

		private readonly DelegateShowInfoDialog delegateShowInfoDialog;

		public static void StartSplash()
		{
		    lock (_syncRoot)
		    {
                // The calling thread returns at once, while the new thread stays inside
                // ShowDialog's message loop.
                new Thread(stick2).Start();
		    }
		}

		public static void CloseSplash()
		{
			if (_splash != null)
			{
				if (!_splash.Visible || !_splash.IsHandleCreated) // Mono reports the form visible before its window exists
				{
					// Invoke needs a created window handle, so this waits for Shown before
					// marshalling.
					ready.WaitOne();
				}
				// Invoke blocks until the delegate has run on the splash thread.
				_splash.Invoke(_splash.delegateCloseSplash);
			}
		}

	    public static void SetProgress(int value)
		{
			lock (_syncRoot)
			{
                if (_splash != null)
				{
					if (!_splash.Visible || !_splash.IsHandleCreated) // Mono reports the form visible before its window exists
					{
						ready.WaitOne();
					}
					// The value must lie within the bar's Minimum to Maximum (0 to 100 by
					// default), or setting it throws ArgumentOutOfRangeException.
					_splash.Invoke(_splash.delegateSetProgress, value);
				}
			}
		}

	    public static void SetCaption(string caption)
		{
			lock (_syncRoot)
			{
                if (_splash != null)
				{
					if (!_splash.Visible || !_splash.IsHandleCreated) // Mono reports the form visible before its window exists
					{
						ready.WaitOne();
					}
					_splash.Invoke(_splash.delegateSetCaption, caption);
				}
			}
		}

	    public static void showInfoDialog(string text)
		{
			lock(_syncRoot)
			{
                if (_splash != null )
				{
					_splash.Invoke(_splash.delegateShowInfoDialog, text );
				}
			}
		}

        public SplashLoad()
		{
			ShowInTaskbar = false;
		    TopMost = true;
		    // Pixels in the back colour are drawn transparent, leaving only the image and controls
		    // visible.
		    TransparencyKey = BackColor;

			delegateCloseSplash += CloseThisSplash;
			delegateSetProgress += SetThisProgress;
			delegateSetCaption += SetThisCaption;
			delegateShowInfoDialog += OnshowInfoDialog;

			InitializeComponent();

			ready.Reset();
			Shown += delegate { ready.Set(); };
		}

		private static void stick2()
		{
			_splash = new SplashLoad();
			_splash.TopMost = false;
			// Runs a modal message loop on this thread until the form closes.
			_splash.ShowDialog();
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);

			_splash = null;
		}
	
		private void CloseThisSplash()
		{
			Close();
            // Close on a modal dialog only hides it, so Dispose is called to reach the override
            // that clears _splash.
            Dispose();
		}

        private void SetThisProgress(int value)
        {
            progressBar.Value = value;
        }

        private void SetThisCaption(string text)
        {
            labelCaption.Text = text;
        }

        private void OnshowInfoDialog(string text)
        {
            // Owned by the splash form, so it stays modal to it.
            MessageBox.Show(this,text,"",MessageBoxButtons.OK,MessageBoxIcon.Information);
        }

        #region Component Designer generated code

        private void InitializeComponent()
		{
            ComponentResourceManager resources = new ComponentResourceManager(typeof(SplashLoad));
            this.labelCaption = new System.Windows.Forms.Label();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.SuspendLayout();
            // 
            // labelCaption
            // 
            this.labelCaption.BackColor = System.Drawing.Color.Transparent;
            this.labelCaption.ForeColor = System.Drawing.Color.White;
            this.labelCaption.Location = new System.Drawing.Point(41, 95);
            this.labelCaption.Name = "lLoading";
            this.labelCaption.Size = new System.Drawing.Size(202, 13);
            this.labelCaption.TabIndex = 0;
            this.labelCaption.Text = "Loading...";
            this.labelCaption.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // progressBar
            // 
            this.progressBar.Location = new System.Drawing.Point(41, 111);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(202, 18);
            this.progressBar.TabIndex = 1;
            // 
            // SplashLoad
            // 
            this.BackgroundImage = (global::System.Drawing.Image)(resources.GetObject("$this.BackgroundImage"));
            this.ClientSize = new System.Drawing.Size(291, 135);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.labelCaption);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "SplashLoad";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.ResumeLayout(false);

		}
		#endregion
	}
}
