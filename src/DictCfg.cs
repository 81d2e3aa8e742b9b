/*
 * Holds the index path, the dictionary path and the last keyword. It loads them at construction
 * from a text file beside the executable and writes them back on Dispose. The file has one value
 * per line in that order. Missing lines keep the defaults, and any read or write error is ignored,
 * so the program runs without the file.
 */
using System;
using System.Reflection;
using System.IO;

namespace dict {
   public class DictCfg:IDisposable {
      private const String DEF_IDXFILENAME  = "dict.idx";
      private const String DEF_DICTFILENAME = "dict.txt";
      private const String DEF_KEYWORD      = "";
   // ------------------
      private String m_idxfilename = null;
      private String m_dictfilename= null;
      private String m_keyword     = null;
   // ------------------
      private static String CONFIGFILE {
         // Turns the assembly's code base URI into a local path when it is a file URI, then swaps
         // the extension. A program at \app\dict.exe gives \app\dict.cfg.
         get {
            String ret = Assembly.GetExecutingAssembly().GetName().CodeBase;
            Uri uri = new Uri(ret);
            if (uri.IsFile) ret = uri.LocalPath;
            return Path.ChangeExtension(ret,".cfg");
         }
      }

      public DictCfg() {
         m_idxfilename  = DEF_IDXFILENAME;
         m_dictfilename = DEF_DICTFILENAME;
         m_keyword      = DEF_KEYWORD;
         readCfg();
      }

      private void readCfg() {
         StreamReader sr = null;
         String line1 = null;
         String line2 = null;
         String line3 = null;
         try {
            sr = new StreamReader(CONFIGFILE);
            line1 = sr.ReadLine();
            line2 = sr.ReadLine();
            line3 = sr.ReadLine();
         }catch(Exception) {
         }
         if (sr!=null) {
            try { sr.Close(); }
            catch(Exception) {}
         }
         // A file with only two lines sets both paths and leaves the keyword at its default.
         if (line1!=null) m_idxfilename  = line1;
         if (line2!=null) m_dictfilename = line2;
         if (line3!=null) m_keyword      = line3;
      }

      private void writeCfg() {
         StreamWriter sw = null;
         try {
            sw = new StreamWriter(CONFIGFILE);
            sw.WriteLine(m_idxfilename);
            sw.WriteLine(m_dictfilename);
            sw.WriteLine(m_keyword);
         }catch(Exception) {
         }
         if (sw!=null) {
            try { sw.Close(); }
            catch(Exception) {}
         }
      }
   // IDisposable
      public void Dispose() {
         // Dispose only saves. DictForm calls it while closing, and that is when edits made during
         // the session reach the file.
         writeCfg();
      }
   // accessor
      public String idxfile {
         get { return m_idxfilename; }
         set { m_idxfilename = value; }
      }
      public String dictfile {
         get { return m_dictfilename; }
         set { m_dictfilename = value; }
      }
      public String keyword {
         get { return m_keyword; }
         set { m_keyword = value; }
      }
   }
}
