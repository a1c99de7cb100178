/*
 * Bundles a Windows Forms form with a name and a flag for showing it on a new thread. The flag can
 * only be set through the three-argument constructor, and the two-argument one passes false.
 */
using System.Windows.Forms;

namespace Daltalix.Measurement.Common
{
    public class ShowFormHolder
    {
        private Form form;
        private string name;
        private bool showInNewThread;

        public ShowFormHolder(Form formToShow, string name)
            : this(formToShow, name, false)
        {

        }

        public ShowFormHolder(Form formToShow, string name, bool showInNewThread)
        {
            this.showInNewThread = showInNewThread;
            this.Form = formToShow;
            this.name = name;
        }

        public bool ShowInNewThread
        {
            get
            {
                return showInNewThread;
            }
        }

        public Form Form
        {
            get { return form; }
            set { form = value; }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }
    }
}
