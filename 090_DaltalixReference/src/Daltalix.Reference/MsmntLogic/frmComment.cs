using System.Resources;
using System.Windows.Forms;
using Daltalix.Common;

namespace Daltalix.Measurement.MsmntLogic
{
   /// <summary>
   /// Asks for a comment on the trace just measured.
   /// </summary>
   public class frmComment : frmBaseDialog
   {
      private readonly TextBox txtComment = new TextBox();
      private readonly Button btnOk = new Button();

      public frmComment()
      {
         ResourceManager resourceManager = Loader.getLanguageResource();

         this.Text = resourceManager.GetString("Comment");
         this.FormBorderStyle = FormBorderStyle.FixedDialog;
         this.StartPosition = FormStartPosition.CenterScreen;
         this.MaximizeBox = this.MinimizeBox = false;
         this.ClientSize = new System.Drawing.Size(320, 110);

         this.txtComment.Multiline = true;
         this.txtComment.SetBounds(12, 12, 296, 54);

         this.btnOk.Text = resourceManager.GetString("Ok");
         this.btnOk.SetBounds(233, 74, 75, 25);
         this.btnOk.DialogResult = DialogResult.OK;

         this.Controls.AddRange(new Control[] { this.txtComment, this.btnOk });
      }

      /// <summary>The comment entered; empty when none.</summary>
      public string Comment
      {
         get { return this.txtComment.Text; }
         set { this.txtComment.Text = value; }
      }
   }
}
