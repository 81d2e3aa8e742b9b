/*
 * Refers to one dictionary entry by its byte offset and length within the dictionary stream, and
 * reads it back as text in the system default encoding.
 */
using System;
using System.Text;
using System.IO;

namespace dict {
   public class DictEntryRef {
      public static Encoding DICT_ENCODING = Encoding.Default;

      private int m_beg = 0;
      private short m_len = 0;
      public DictEntryRef(long from,long to) {
         m_beg = (int)from;
         // The to offset is exclusive, so from 100 and to 140 give length 40. A to before from
         // gives length zero.
         m_len = (short) (to-from);
         if (m_len<0) m_len = 0;
      }

      public int beg { get {return m_beg;} }
      public short len { get {return m_len;} }

      public String read(Stream input) {
         String ret;
         if (m_len>0) {
            byte[] buf = new byte[m_len];
            // The stream position is restored afterwards, so the caller's own position in the
            // stream is kept.
            long oldpos = input.Position;
            input.Position = m_beg;
            int rd = input.Read(buf,0,buf.Length-1);
            ret = DICT_ENCODING.GetString(buf,0,rd);
            input.Position = oldpos;
         }else ret = String.Empty;
         return ret;
      }

      public override String ToString() {
         StringBuilder sb = new StringBuilder();
         sb.Append(m_beg).Append(' ').Append(m_len);
         return sb.ToString();
      }
     
   }
}
