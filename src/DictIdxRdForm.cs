using System;
using System.Drawing;
using System.Windows.Forms;

namespace dict {
   /// <summary>
   /// Modal wait dialog shown while DictIndex reads an index file and reports progress to it.
   /// </summary>
   public class DictIdxRdForm:Form,IProgress{
      private int m_progressval = 0;
      private DictIndex m_index;
      private ProgressBar m_progress = null;
      private EventHandler m_evprogress;
      private EventHandler m_evclose;


      private DictIdxRdForm() {
         m_progressval  = 0;

         m_progress     = new ProgressBar();
         m_progress.Minimum = 0;
         m_progress.Maximum = 100;

         m_evprogress = new EventHandler(internal_progress);
         m_evclose    = new EventHandler(internal_close);

         FormBorderStyle = FormBorderStyle.FixedDialog;
         Closing        += new System.ComponentModel.CancelEventHandler(onClose);
         InitializeComponent();
         m_index = null;
      }

      private void read(String anIdxFileName) {
         m_index =  new DictIndex(anIdxFileName,this);
      }

      private void InitializeComponent() {
         SuspendLayout();
         
         Text      = Dict.res("Reading index file");
         Size      = new Size(220,90);
         Controls.Clear();

         Label     lab       = new Label();

         m_progress.Location = new Point(5,5);
         m_progress.Size     = new Size(200,30);

         lab.Location        = new Point(5,40);
         lab.Size            = new Size(200,30);
         lab.Text            = Dict.res("Please wait ...");

         Controls.Add(m_progress);
         Controls.Add(lab);

         ResumeLayout(false);
      }

      private DictIndex index {get {return m_index;}}

      private void onClose(Object sender,EventArgs e) {
      }

      private void internal_progress(Object sender,EventArgs e) {
         m_progress.Value = m_progressval;
      }

      private void internal_close(Object sender,EventArgs e) {
         Close();
      }
   //--- file progress -------------------
      public void progress(int perc) {
         if (perc!=m_progressval) {
            m_progressval = perc;
            try {
               // Exceptions are swallowed because progress may arrive before the window handle
               // exists or after it closes. BeginInvoke never waits for the UI thread, which joins
               // the reader once the dialog is closed.
               BeginInvoke(m_evprogress);
            }catch (Exception) {}
         }
      }

      public void ready(String msg) {
         if (msg!=null) MessageBox.Show(msg,Dict.res("Info"));
         // ready is expected to end the read; it closes the dialog through the UI thread, which
         // lets rdIndex continue. A dialog the user closed first has lost its window, and
         // BeginInvoke then throws.
         try {
            BeginInvoke(m_evclose);
         }catch (Exception) {}
      }

      private void stop() {
         if (m_index!=null) m_index.stop();
      }

      /// <summary>
      /// Starts the read, blocks in the modal dialog until ready closes it, then stops the index
      /// and returns it, possibly null.
      /// </summary>
      public static DictIndex rdIndex(String anIdxFileName) {
         DictIdxRdForm dif = new DictIdxRdForm();
         // The read starts once the dialog has its window, so ready can close it.
         dif.Load += delegate { dif.read(anIdxFileName); };
         dif.ShowDialog();
         dif.stop();
         return dif.index;
      }
   }
}
