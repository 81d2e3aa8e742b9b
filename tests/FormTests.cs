/*
 * Drives the program's windows through code: each test builds data with the IndexTests helpers and
 * saves settings with DictCfg. It then runs a form on an STA thread via onUiThread, presses
 * buttons and menu items, and reads results back from the controls. Settings saved through one
 * DictCfg are read back by a new one, so tests share that saved state. Timers on the window thread
 * close dialogs mid-work, to check what is returned or left on disk.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace dict.Tests {
   /// <summary>Drives the program's windows; they need a display (xvfb-run).</summary>
   public class FormTests {
      /// <summary>
      /// Runs a step on a thread of its own, so a window that never closes fails the test instead
      /// of hanging it.
      /// </summary>
      private static void onUiThread(Action step) {
         Exception error = null;
         // The step's exception is kept and rethrown on the test thread after the join, because an
         // unhandled exception on this thread would end the process instead of failing the test.
         Thread t = new Thread(() => { try { step(); } catch (Exception e) { error = e; } });
         t.IsBackground = true;
         t.SetApartmentState(ApartmentState.STA);
         t.Start();
         Assert.True(t.Join(30000), "the window did not close within 30 s");
         if (error != null) throw new Exception("failed on the window's thread", error);
      }

      private static void click(Form f, string button) {
         // First throws when no button has exactly this caption, which fails the test.
         f.Controls.OfType<Button>().First(b => b.Text == button).PerformClick();
      }

      [Fact]
      public void StartShowsTheSavedKeywordSearchesTheSavedIndexAndExitSaves() {
         string message;
         DictCfg cfg = new DictCfg();
         cfg.idxfile = IndexTests.BuildIndex(out message);
         cfg.keyword = "garden";
         cfg.Dispose();
         string console = null, keyword = null, answer = null;
         onUiThread(() => {
            TextWriter stdout = Console.Out;
            StringWriter captured = new StringWriter();
            Console.SetOut(captured);
            DictForm f;
            // Console output is captured only while the form is built, and the old writer is
            // restored even if the constructor throws.
            try { f = new DictForm(); } finally { Console.SetOut(stdout); }
            console = captured.ToString();
            // Controls[0] holds the keyword and Controls[1] the answer, both found by position, so
            // reordering the form's controls breaks these lookups.
            keyword = f.Controls[0].Text;
            f.Controls[0].Text = "house";
            f.Menu.MenuItems[1].MenuItems[0].PerformClick(); // Search, Exact
            answer = f.Controls[1].Text;
            f.Show();
            f.Menu.MenuItems[0].MenuItems[1].PerformClick(); // Dictionary, Exit
         });
         Assert.Equal("", console);
         Assert.Equal("garden", keyword);
         // Both lines with the headword house come back in file order, each followed by \n.
         Assert.Equal("house :: Haus\ngreen house, garden :: Gartenhaus\n", answer);
         // A fresh DictCfg reads the keyword typed before Exit, so Exit has saved the settings.
         Assert.Equal("house", new DictCfg().keyword);
      }

      [Fact]
      public void ReadingAnIndexReturnsIt() {
         string message;
         string idxfile = IndexTests.BuildIndex(out message);
         DictIndex idx = null;
         onUiThread(() => idx = DictIdxRdForm.rdIndex(idxfile));
         Assert.Equal(new[] { "mouse (small) :: Maus" }, idx.get("mouse"));
         idx.Dispose();
      }

      [Fact]
      public void ConfigOkAppliesThePathsAndCancelDiscardsThem() {
         DictCfg cfg = new DictCfg();
         cfg.idxfile = "old.idx";
         string afterCancel = null;
         onUiThread(() => {
            // Cancel runs first, so afterCancel records the path while only Cancel has been
            // pressed; OK then applies new.idx to the same cfg.
            foreach (string button in new[] { "Cancel", "OK" }) {
               CfgForm f = new CfgForm(cfg);
               f.Shown += delegate { f.Controls[1].Text = "new.idx"; click(f, button); };
               f.ShowDialog();
               if (afterCancel == null) afterCancel = cfg.idxfile;
            }
         });
         Assert.Equal("old.idx", afterCancel);
         cfg.Dispose();
         Assert.Equal("new.idx", new DictCfg().idxfile);
      }

      /// <summary>Writes a dictionary of 200,000 lines, each with a headword of its own.</summary>
      private static DictCfg bigDict() {
         string dir = IndexTests.NewDir();
         DictCfg cfg = new DictCfg();
         cfg.dictfile = Path.Combine(dir, "big.txt");
         cfg.idxfile = Path.Combine(dir, "big.idx");
         using (StreamWriter w = new StreamWriter(cfg.dictfile)) {
            for (int i = 0; i < 200000; i++) {
               string word = "";
               // Writes n in base 26, lowest digit first, to four letters: 0 gives aaaa and 27
               // gives bbaa, so all 200,000 words differ (26^4 is 456,976).
               for (int n = i; word.Length < 4; n /= 26) word += (char)('a' + n % 26);
               w.WriteLine("{0} lemma :: meaning of {0}", word);
            }
         }
         return cfg;
      }

      [Fact]
      public void ClosingTheWaitDialogStillReturnsTheIndex() {
         DictCfg cfg = bigDict();
         Progress p = new Progress();
         new DictImport(p, cfg.dictfile, cfg.idxfile).start();
         p.Wait();
         onUiThread(() => {
            // The close races the reader, so it is tried ten times.
            for (int i = 0; i < 10; i++) {
               System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
               timer.Interval = 10;
               timer.Tick += delegate {
                  // Ticks are delivered by this thread's message loop while rdIndex's form is
                  // open; the form is closed only once its progress bar has moved, so the read is
                  // under way.
                  Form f = Application.OpenForms.OfType<DictIdxRdForm>().LastOrDefault();
                  if (f != null && f.Controls.OfType<ProgressBar>().First().Value > 0) { timer.Stop(); f.Close(); }
               };
               timer.Start();
               DictIndex idx = DictIdxRdForm.rdIndex(cfg.idxfile);
               timer.Dispose();
               // zzzk is the word for 193,335, near the file's end, so finding it shows the whole
               // index was read.
               Assert.Equal(new[] { "zzzk lemma :: meaning of zzzk" }, idx.get("zzzk"));
               idx.Dispose();
            }
         });
      }

      [Fact]
      public void ClosingTheConfigDialogEndsARunningLoad() {
         DictCfg cfg = bigDict();
         onUiThread(() => {
            CfgForm f = new CfgForm(cfg);
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 300;
            timer.Tick += delegate { timer.Stop(); click(f, "Cancel"); };
            f.Shown += delegate { click(f, "Load"); timer.Start(); };
            f.ShowDialog();
         });
         // Cancelling 300 ms into the 200,000-line load must leave no index file behind.
         Assert.False(File.Exists(cfg.idxfile));
      }
   }
}
