/*
 * Lets the user choose an index file and a dictionary file, and run an import of the dictionary on
 * a worker. The import reports through the IProgress methods: progress stores the percentage and
 * posts a bar update to the UI thread, and ready shows a message. Starting another import or
 * closing the dialog disposes any running one first. Only an OK close copies both paths into the
 * shared DictCfg.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Text;

namespace dict {
   public class CfgForm : Form,IProgress {
      private TextBox m_idxfile  = null;
      private TextBox m_dictfile = null;
      private ProgressBar m_progress = null;
      private int m_progressval = 0;
      private EventHandler m_evprogress = null;
      private DictImport m_dictimport = null;
      private DictCfg m_cfg = null;

      /// <summary>
      /// Positions the text boxes and progress bar that the constructor creates, so it must run
      /// after they exist. The buttons are local and are reached only through their Click handlers.
      /// </summary>
      private void InitializeComponent() {
         SuspendLayout();

         AutoScroll      = true;
         Size            = new Size(260,210);

         Controls.Clear();
         
         Label     labIdx     = null;
         Label     labDict    = null;
         Button    btnSelIdx  = null;
         Button    btnSelDict = null;
         Button    btnLoad    = null;
         Button    btnOK = null;
         Button    btnCan= null;
         Size      msz   =  new Size(70,20);
 
         labIdx = new Label();
         labIdx.Location  = new Point(5,5);
         labIdx.Text      = Dict.res("Index file");

         m_idxfile.Location = new Point(5,30);
         m_idxfile.Size     = new Size(170,30);

         labDict = new Label();
         labDict.Location  = new Point(5,60);
         labDict.Text      = Dict.res("Dictionary file");

         m_dictfile.Location = new Point(5,85);
         m_dictfile.Size     = new Size(100,30);

         btnSelIdx      = new Button();
         btnSelIdx.Location  = new Point(175,30);
         btnSelIdx.Size      = msz;
         btnSelIdx.Text      = Dict.res("Select");

         btnSelDict      = new Button();
         btnSelDict.Location  = new Point(105,85);
         btnSelDict.Size      = msz;
         btnSelDict.Text      = Dict.res("Select");

         btnLoad           = new Button();
         btnLoad.Location  = new Point(175,85);
         btnLoad.Size      = msz;
         btnLoad.Text      = Dict.res("Load");

         m_progress.Location = new Point(5,120);
         m_progress.Size     = new Size(240,20);

         btnOK          = new Button();
         btnOK.Location = new Point(40,150);
         btnOK.Size     = msz;
         btnOK.Text     = Dict.res("OK");
         btnOK.DialogResult = DialogResult.OK;

         btnCan         = new Button();
         btnCan.Location= new Point(140,150);
         btnCan.Size    = msz;
         btnCan.Text    = Dict.res("Cancel");
         btnCan.DialogResult = DialogResult.Cancel;

         Controls.Add(labIdx);
         Controls.Add(m_idxfile);
         Controls.Add(btnSelIdx);
         Controls.Add(labDict);
         Controls.Add(m_dictfile);
         Controls.Add(btnSelDict);
         Controls.Add(btnLoad);
         Controls.Add(m_progress);
         Controls.Add(btnOK);
         Controls.Add(btnCan);

         Text           = Dict.res("Config");

         ResumeLayout(false);

         btnSelIdx.Click += new EventHandler(onSelIdxFile);
         btnSelDict.Click += new EventHandler(onSelDictFile);
         btnLoad.Click += new EventHandler(onLoadDictFile);
      }

      private void internal_progress(Object sender,EventArgs e) {
         m_progress.Value = m_progressval;
      }

      //--- IProgress--------------------
      public void progress(int perc) {
         // Repeated percentages are dropped, so the UI thread gets one posted update per distinct
         // value.
         if (perc!=m_progressval) {
            m_progressval = perc;
            // progress is called from the import worker, so the bar is updated on the UI thread
            // with the stored value; BeginInvoke never waits for it, so closing the dialog can
            // join the worker.
            BeginInvoke(m_evprogress);
         }
      }
      
      public void ready(String msg) {
         if (msg!=null) MessageBox.Show(msg,Dict.res("Info"));
      }
      //--- IProgress--------------------

      private void onSelIdxFile(Object sender,EventArgs e) {
         // The filter offers the current file's extension first, then all files. For a current
         // name dict.idx it becomes .idx|*.idx|All|*.*, with All translated by Dict.res.
         // FilterIndex 1 preselects that first pair.
         StringBuilder sb = new StringBuilder();
         FileInfo curfi = new FileInfo(m_idxfile.Text);
         DirectoryInfo curdi = curfi.Directory;
         String ext = curfi.Extension;
         if ((ext!=null)&&(ext.Length>0)) {
            sb.Append(ext).Append("|*").Append(ext).Append('|');
         }
         sb.Append(Dict.res("All")).Append("|*.*");
         OpenFileDialog fd = new OpenFileDialog();
         fd.Filter = sb.ToString();
         fd.FilterIndex = 1;
         if (curdi.Exists) fd.InitialDirectory = curdi.FullName;
         if (fd.ShowDialog()==DialogResult.OK) {
            m_idxfile.Text = fd.FileName;
         }
      }
      private void onLoadDictFile(Object sender,EventArgs e) {
         // Any earlier import is disposed before a new one replaces the reference.
         stop();
         m_dictimport = new DictImport(this,m_dictfile.Text,m_idxfile.Text);
         m_dictimport.start();
      }
      private void onSelDictFile(Object sender,EventArgs e) {
         StringBuilder sb = new StringBuilder();
         FileInfo curfi = new FileInfo(m_dictfile.Text);
         DirectoryInfo curdi = curfi.Directory;
         String ext = curfi.Extension;
         if ((ext!=null)&&(ext.Length>0)) {
            sb.Append(ext).Append("|*").Append(ext).Append('|');
         }
         sb.Append(Dict.res("All")).Append("|*.*");
         OpenFileDialog fd = new OpenFileDialog();
         fd.Filter = sb.ToString();
         fd.FilterIndex = 1;
         if (curdi.Exists) fd.InitialDirectory = curdi.FullName;
         if (fd.ShowDialog()==DialogResult.OK) {
            m_dictfile.Text = fd.FileName;
         }
      }
      private void onClose(Object sender,EventArgs e) {
         stop();
         // Paths are saved only when the dialog closed with OK. DictForm reads m_cfg.idxfile right
         // after ShowDialog returns, so the copy has to happen here in Closing.
         if ((DialogResult==DialogResult.OK)&&(m_cfg!=null)) {
            m_cfg.idxfile  = m_idxfile.Text;
            m_cfg.dictfile = m_dictfile.Text;
         }
      }
      private void stop() {
         if (m_dictimport!=null) {
            m_dictimport.Dispose();
            m_dictimport = null;
         }
      }
   // ------------------------------
      public CfgForm(DictCfg cfg) {
         m_cfg = cfg;
         m_dictimport = null;

         m_evprogress = new EventHandler(internal_progress);

         m_idxfile  = new TextBox();
         m_dictfile = new TextBox();

         m_progress     = new ProgressBar();
         m_progress.Minimum = 0;
         m_progress.Maximum = 100;
         m_progressval = 0;

         FormBorderStyle = FormBorderStyle.FixedDialog;
         Closing += new System.ComponentModel.CancelEventHandler(onClose);

         InitializeComponent();

         // The stored paths are filled in after layout. A null cfg leaves both boxes empty, and
         // nothing is written back.
         if (cfg!=null) {
            m_idxfile.Text  = cfg.idxfile;
            m_dictfile.Text = cfg.dictfile;
         }

      }
   }
}
