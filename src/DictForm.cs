/*
 * Main window with a keyword box, a read-only result box, and menus for configuration and for
 * exact or regular-expression lookup in a DictIndex. At startup it loads DictCfg and reads the
 * configured index if that file exists. The configuration dialog replaces the index after an OK
 * close. A search with results stores the keyword in the configuration, and closing the window
 * disposes DictCfg, which saves it.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.Text;
using System.Reflection;

namespace dict {
   public class DictForm:Form {
      private TextBox   m_keyword = null;
      private TextBox   m_answer = null;
      private DictIndex m_dictindex = null;
      private DictCfg   m_cfg = null;

      private void printExcp(String aTitle,Exception anExcp) {
         if (anExcp!=null) {
            StringBuilder sb = new StringBuilder();
            if (aTitle!=null) sb.Append(aTitle).Append(Utils.newline);
            sb.Append(anExcp.ToString());
            MessageBox.Show(sb.ToString(),Dict.res("Error"));
         }
      }
   // ---------------     
      private void InitializeComponent() {
         SuspendLayout();
         AutoScroll = true;
         Controls.Clear();
         resizeControls();
         Controls.Add(m_keyword);
         Controls.Add(m_answer);

         MenuItem miExit = new MenuItem();
         miExit.Text = Dict.res("Exit");
         miExit.Click += new EventHandler(onMenuExit);

         MenuItem miCfg = new MenuItem();
         miCfg.Text = Dict.res("Config");
         miCfg.Click += new EventHandler(onMenuCfg);

         MenuItem miDict = new MenuItem();
         miDict.Text = Dict.res("Dictionary");
         miDict.MenuItems.Add(miCfg);
         miDict.MenuItems.Add(miExit);

         MenuItem miRegExpr = new MenuItem();
         miRegExpr.Text = Dict.res("Reg. Expr.");
         miRegExpr.Click += new EventHandler(onMenuSearchRE);

         MenuItem miExact = new MenuItem();
         miExact.Text = Dict.res("Exact");
         miExact.Click += new EventHandler(onMenuSearchExact);

         MenuItem miSearch = new MenuItem();
         miSearch.Text = Dict.res("Search");
         miSearch.MenuItems.Add(miExact);
         miSearch.MenuItems.Add(miRegExpr);

         MainMenu mm = new MainMenu();
         mm.MenuItems.Add(miDict);
         mm.MenuItems.Add(miSearch);
         Menu = mm;

         Text     = Dict.res("Dictionary");
         Name     = "Dictionary";
         ResumeLayout(false);
      }
   // ---------------     
      private void onClose(Object sender,EventArgs e) {
         // Disposing DictCfg writes the configuration file, so the last keyword and paths persist.
         if (m_cfg!=null) {
            m_cfg.Dispose();
         }
      }
      private void onResize(Object sender,EventArgs e) {
         resizeControls();
      }
      private void onKeywordGotFocus (Object sender,EventArgs e) {
         Utils.sip(true);
         // Focusing the keyword box clears it, so a new word can be typed without deleting the old
         // one.
         m_keyword.Text = String.Empty;
      }
      private void onMenuExit(Object sender,EventArgs e) {
         Close();
      }
      private void onMenuCfg(Object sender,EventArgs e) {
         try {
            CfgForm cf = new CfgForm(m_cfg);
            if (cf.ShowDialog()==DialogResult.OK) {
               // The old index is disposed before rdIndex reads the path that CfgForm stored while
               // closing.
               if (m_dictindex!=null) {
                  m_dictindex.Dispose();
                  m_dictindex = null;
               }
               m_dictindex = DictIdxRdForm.rdIndex(m_cfg.idxfile);
            }
         }catch (Exception ex) {
            printExcp(Dict.res("Configuration error"),ex);
         }
      }
      private void onMenuSearchRE(Object sender,EventArgs e) {
         if (m_dictindex!=null) {
            m_answer.Text = String.Empty;
            String[] ar = m_dictindex.getre(m_keyword.Text);
            if (ar!=null) {
               // The total length of each non-null line plus a newline presizes the builder. A
               // result with no non-null lines leaves the answer box empty and keeps the saved
               // keyword.
               int size = 0;
               foreach(String s in ar) {
                  if (s!=null) {
                     size += s.Length;
                     size += Utils.newline.Length;
                  }
               }
               if (size>0) {
                  m_cfg.keyword = m_keyword.Text;
                  StringBuilder sb = new StringBuilder(size);
                  foreach(String s in ar) if (s!=null) sb.Append(s).Append(Utils.newline);
                  m_answer.Text = sb.ToString();
                  m_answer.Focus();
               }
            }
         }
      }
      /// <summary>
      /// Works the same way as the regular-expression search, but asks DictIndex.get for an exact
      /// match.
      /// </summary>
      private void onMenuSearchExact(Object sender,EventArgs e) {
         if (m_dictindex!=null) {
            m_answer.Text = String.Empty;
            String[] ar = m_dictindex.get(m_keyword.Text);
            if (ar!=null) {
               int size = 0;
               foreach(String s in ar) {
                  if (s!=null) {
                     size += s.Length;
                     size += Utils.newline.Length;
                  }
               }
               if (size>0) {
                  m_cfg.keyword = m_keyword.Text;
                  StringBuilder sb = new StringBuilder(size);
                  foreach(String s in ar) if (s!=null) sb.Append(s).Append(Utils.newline);
                  m_answer.Text = sb.ToString();
                  m_answer.Focus();
               }
            }
         }
      }

      /// <summary>
      /// Both text boxes track the form size. A form 240 wide and 320 high gives boxes 220 wide,
      /// with the answer box 200 high below the keyword box.
      /// </summary>
      private void resizeControls() {
         Size mysize = Size;
         int myhgt = mysize.Height;
         int mywid = mysize.Width;

         m_keyword.Location = new Point(5,5);
         m_keyword.Size     = new Size(mywid-20,30);
         m_answer.Location  = new Point(5,40);
         m_answer.Size      = new Size(mywid-20,myhgt-120);
      }
   // ---------------     
      public DictForm() {
         m_dictindex = null;
         m_cfg = new DictCfg();

         m_keyword  = new TextBox();
         m_keyword.Text = m_cfg.keyword;
         
         m_answer   = new TextBox();
         m_answer.Multiline = true;
         m_answer.ReadOnly  = true;
         m_answer.WordWrap  = false;
         m_answer.ScrollBars= ScrollBars.Both;

         Closing += new System.ComponentModel.CancelEventHandler(onClose);
         this.Resize    += new EventHandler(onResize);
         m_keyword.GotFocus    += new EventHandler(onKeywordGotFocus);

         // Layout needs the text boxes created above, because resizeControls sizes them.
         InitializeComponent();

         try {
            // Any failure loading the embedded icon is reported, and the form still opens.
            Stream s=Assembly.GetExecutingAssembly().GetManifestResourceStream("dict.ico");
            Icon ic=new Icon(s);
            s.Close();
            Icon = ic;
         }catch(Exception e) {
            printExcp("ctor",e);
         }
         
         try {
            // Without an existing index file the form starts with no index, and both searches do
            // nothing until one is configured.
            if (File.Exists(m_cfg.idxfile)) m_dictindex = DictIdxRdForm.rdIndex(m_cfg.idxfile);
         }catch (Exception ex) {
            printExcp(Dict.res("Initialization error"),ex);
         }
      }
   }
}
