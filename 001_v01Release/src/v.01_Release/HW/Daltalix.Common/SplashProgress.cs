using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace Daltalix.Common
{
	/// <summary>
	/// Progress window for long tasks that run on the GUI thread (report creation, device detection).
	/// The window is shown modal on a thread of its own with its own message loop, so that it keeps painting
	/// while the caller works. StartSplash shows it (or, if it is open, sets the new caption), SetProgress sets
	/// 0..100 %, SetProgressIndetermined switches to a running bar for tasks of unknown length, CloseSplash closes
	/// it (and may be called when no window is open).
	/// </summary>
	public class SplashProgress : Form
	{
		private delegate void DelegateSetIndetermined(bool value);

		private static readonly object syncRoot = new object();
		private static SplashProgress splash;
		private static Thread splashThread;

		private readonly DelegateSetCaption delegateSetCaption;
		private readonly DelegateSetProgress delegateSetProgress;
		private readonly DelegateSetIndetermined delegateSetIndetermined;
		private readonly DelegateCloseSplash delegateCloseSplash;

		private Panel panelFrame;
		private Label labelCaption;
		private ProgressBar progressBar;
		private bool closeAllowed;

		#region Static interface

		public static void StartSplash(string caption)
		{
			lock (syncRoot)
			{
				if (splash != null && splashThread != null && splashThread.IsAlive)
				{
					splash.Call(splash.delegateSetCaption, caption);
					splash.Call(splash.delegateSetIndetermined, false);
					splash.Call(splash.delegateSetProgress, 0);
					return;
				}

				SplashProgress form = null;
				// not disposed: the window thread may still set it after a timeout below
				ManualResetEvent ready = new ManualResetEvent(false);
				Thread thread = new Thread(delegate()
				{
					try
					{
						form = new SplashProgress(caption);
						form.Shown += delegate { ready.Set(); };
						form.ShowDialog();
					}
					catch (Exception e)
					{
						Log.Error("Progress window failed", e);
					}
					finally
					{
						ready.Set();
						if (form != null)
						{
							form.Dispose();
						}
					}
				});
				thread.Name = "SplashProgress";
				thread.IsBackground = true;
				thread.SetApartmentState(ApartmentState.STA);
				thread.Start();

				// the caller goes on when the window is up (or failed); do not hang the program if the window
				// system never answers
				ready.WaitOne(10000, false);

				splash = form;
				splashThread = thread;
			}
		}

		public static void SetProgress(int value)
		{
			lock (syncRoot)
			{
				if (splash != null)
				{
					splash.Call(splash.delegateSetProgress, value);
				}
			}
		}

		public static void SetProgressIndetermined(bool indetermined)
		{
			lock (syncRoot)
			{
				if (splash != null)
				{
					splash.Call(splash.delegateSetIndetermined, indetermined);
				}
			}
		}

		public static void CloseSplash()
		{
			SplashProgress form;
			Thread thread;
			lock (syncRoot)
			{
				form = splash;
				thread = splashThread;
				splash = null;
				splashThread = null;
			}

			if (form == null)
			{
				return;
			}

			form.Call(form.delegateCloseSplash);
			if (thread != null && thread != Thread.CurrentThread)
			{
				thread.Join(5000);
			}
		}

		#endregion

		private SplashProgress(string caption)
		{
			delegateSetCaption = SetThisCaption;
			delegateSetProgress = SetThisProgress;
			delegateSetIndetermined = SetThisIndetermined;
			delegateCloseSplash = CloseThisSplash;

			InitializeComponent();
			labelCaption.Text = caption;
		}

		/// <summary>
		/// Runs a delegate on the window's thread; a window that is gone (closed, never shown) is ignored
		/// </summary>
		private void Call(Delegate method, params object[] args)
		{
			try
			{
				if (!IsDisposed && IsHandleCreated)
				{
					Invoke(method, args);
				}
			}
			catch (InvalidOperationException)
			{
				// handle destroyed meanwhile (ObjectDisposedException included)
			}
		}

		private void SetThisCaption(string caption)
		{
			labelCaption.Text = caption;
		}

		private void SetThisProgress(int value)
		{
			progressBar.Value = Math.Max(progressBar.Minimum, Math.Min(progressBar.Maximum, value));
		}

		private void SetThisIndetermined(bool indetermined)
		{
			progressBar.Style = indetermined ? ProgressBarStyle.Marquee : ProgressBarStyle.Blocks;
			progressBar.MarqueeAnimationSpeed = indetermined ? 30 : 0;
		}

		private void CloseThisSplash()
		{
			closeAllowed = true;
			Close();
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			// the task, not the user, ends the window (Alt+F4)
			if (!closeAllowed && e.CloseReason == CloseReason.UserClosing)
			{
				e.Cancel = true;
			}
			base.OnFormClosing(e);
		}

		private void InitializeComponent()
		{
			this.panelFrame = new System.Windows.Forms.Panel();
			this.labelCaption = new System.Windows.Forms.Label();
			this.progressBar = new System.Windows.Forms.ProgressBar();
			this.panelFrame.SuspendLayout();
			this.SuspendLayout();
			// 
			// labelCaption
			// 
			this.labelCaption.Location = new System.Drawing.Point(12, 12);
			this.labelCaption.Name = "labelCaption";
			this.labelCaption.Size = new System.Drawing.Size(294, 20);
			this.labelCaption.TabIndex = 0;
			this.labelCaption.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// progressBar
			// 
			this.progressBar.Location = new System.Drawing.Point(12, 38);
			this.progressBar.Minimum = 0;
			this.progressBar.Maximum = 100;
			this.progressBar.Name = "progressBar";
			this.progressBar.Size = new System.Drawing.Size(294, 18);
			this.progressBar.TabIndex = 1;
			// 
			// panelFrame
			// 
			this.panelFrame.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.panelFrame.Controls.Add(this.labelCaption);
			this.panelFrame.Controls.Add(this.progressBar);
			this.panelFrame.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panelFrame.Name = "panelFrame";
			// 
			// SplashProgress
			// 
			this.ClientSize = new System.Drawing.Size(320, 70);
			this.Controls.Add(this.panelFrame);
			this.ControlBox = false;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Name = "SplashProgress";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Daltalix 10";
			this.panelFrame.ResumeLayout(false);
			this.ResumeLayout(false);
		}
	}
}
