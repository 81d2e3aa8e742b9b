/*
 * Builds a word index for a dictionary file on a background thread and writes it to a binary index
 * file. A DictParser reads the dictionary and calls addIndex for each word it finds; addIndex
 * collects byte ranges per word in a shared Hashtable and returns whether to go on. Once parsing
 * ends without a stop, saveIdx writes the table out. stop() clears the shared flag and joins the
 * thread; start() always stops any earlier run first.
 */
using System;
using System.Collections;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;

namespace dict
{
	public class DictImport : IDisposable, IDictParserHandler
	{
		/// <summary>
		/// Refs beyond this count for one word are dropped silently, though progress is still
		/// reported.
		/// </summary>
		public const int MAXENTRIES = 150; // max number of refs to a single dict entry

		/// <summary>
		/// Accepts two or more letters, with hyphens only inside: "re-do" matches, while "a" and
		/// "-ab" do not.
		/// </summary>
		private static readonly Regex MUSTMATCH       = new Regex("^\\p{L}(\\p{L}|-)*\\p{L}$", RegexOptions.Compiled);

		private Hashtable m_index;
		private string    m_dictfilename;
		private string    m_idxfilename;
		private long      m_dictfilelen;
		private IProgress m_progress_handler;
		private Thread    m_thr;
		private Exception m_lastexcp;
		private bool      m_continue;

		/// <summary>
		/// Errors here are kept in m_lastexcp rather than thrown, so createproc skips the build and
		/// reports that error through ready().
		/// </summary>
		public DictImport(IProgress aProgressHandler, string aDictFileName, string anIdxFileName)
		{
			m_lastexcp = null;
			try
			{
			m_index             = new Hashtable();
			m_progress_handler  = aProgressHandler;
			m_dictfilename      = aDictFileName;
			m_idxfilename       = anIdxFileName;
			FileInfo fi         = new FileInfo(aDictFileName);
			m_dictfilelen       = fi.Length;
			m_thr               = null;
			m_continue          = false;
			}
			catch (Exception excp)
			{
				m_lastexcp = excp;
			}
		}
		~DictImport()
		{
			Dispose();
		}
		public void Dispose()
		{
			stop();
			if(m_index != null)
			{
				m_index.Clear();
				m_index = null;
			}
			m_dictfilename = null;
			m_idxfilename = null;
			m_progress_handler = null;
			m_dictfilelen = 0;
		}
		/// <summary>
		/// Clearing the flag makes addIndex return false and makes the save loops throw, so Join
		/// ends once the worker sees it.
		/// </summary>
		public void stop()
		{
			m_continue = false;
			if (m_thr != null)
			{
				m_thr.Join();
				m_thr = null;
			}
		}
		public void start()
		{
			stop();
			m_thr = new Thread(new ThreadStart(createproc));
			m_thr.IsBackground = true;
			// The flag is set before Start so the worker never sees a stale false from the stop()
			// call above.
			m_continue = true;
			m_thr.Start();
		}
		private void createproc()
		{
			if(m_lastexcp == null)
			{
				Stream        st = null;
				
				try
				{
					m_index.Clear();
					st = new FileStream(m_dictfilename, FileMode.Open, FileAccess.Read, FileShare.None); // exclusive
					DictParser p = new DictParser(this);
					p.read(st);
					// Skips saving when stop() cut parsing short.
					if(m_continue)
						saveIdx(m_index, m_dictfilename, m_idxfilename, m_progress_handler);
				}
				catch (Exception excp)
				{
					// Keeps the first error, so a constructor failure is not replaced.
					if(m_lastexcp == null)
						m_lastexcp = excp;
				}
				if (st != null)
				{
					try
					{ st.Close(); }
					catch(Exception) {}
				}
			} // endif
			// After stop(), ready() is not called at all, even on error.
			if(m_progress_handler != null && m_continue)
			{
				string tmp;
				if(lastexcp != null)
					tmp = lastexcp.ToString();
				else
					tmp = String.Format(Dict.res("Successfully created index {0} from dictionary {1}"), m_idxfilename, m_dictfilename);
				m_progress_handler.ready(tmp);
			}
		}
		public bool addIndex(string index, long from, long to)
		{
			ArrayList arr;

			// Words failing MUSTMATCH are skipped, but the parser is still told whether to go on.
			if(m_index!= null && index!= null && MUSTMATCH.IsMatch(index))
			{
				if(m_index.ContainsKey(index))
					arr = (ArrayList)m_index[index];
				else
					arr = new ArrayList();
				if(arr.Count < MAXENTRIES)
				{
					arr.Add(new DictEntryRef(from, to));
					m_index[index] = arr;
				}
				if (m_progress_handler != null && m_dictfilelen != 0)
				{
					// Progress is the end offset as a share of file length: to=5000 in a
					// 20000-byte file gives 25.
					int progress = (int)((to*100)/m_dictfilelen);
					if(m_continue)
						m_progress_handler.progress(progress);
				}
			}
			return m_continue;
		}
		
		private void saveIdx(Hashtable anIndex, string aDictFileName, string anIdxFileName, IProgress aProgressHandler)
		{
			DictEntryRef deref;
			BinaryWriter wr = null;
			ICollection keys;
			Exception excp = null;
			int itemscount;
			ArrayList arr;
			byte[] namebytes;

			try
			{
				wr = new BinaryWriter(File.OpenWrite(anIdxFileName));

				if(anIndex != null)
				{
					keys = anIndex.Keys;
					itemscount = anIndex.Count;
				}
				else
				{
					keys = null;
					itemscount = 0;
				}
				// Layout: key count, dictionary name, then per key its name, ref offset and ref
				// count, then every ref as beg and len.
				wr.Write(itemscount);
				namebytes = DictEntryRef.DICT_ENCODING.GetBytes(aDictFileName);
				wr.Write(namebytes.Length);
				wr.Write(namebytes);
				if(itemscount > 0)
				{
					// Each key is visited twice, once per loop; with 200 keys progress rises by
					// one every 4 keys.
					int totalcount = itemscount + itemscount;
					int global_counter = 0;
					int prev_progress = 0;
					int progress;
					int offset = 0;
					int count;

					foreach(object key in keys) // save dictionary words (in uppercase) and refs to their indexes
					{
						// stop() ends the save too, and the half-written file is deleted below.
						if(!m_continue)
							throw new OperationCanceledException();
						arr = (ArrayList)anIndex[key];
						if(arr != null)
						{
							namebytes = DictEntryRef.DICT_ENCODING.GetBytes(key.ToString());
							wr.Write(namebytes.Length);
							wr.Write(namebytes);
							count = arr.Count;
							// The offset counts refs, not bytes: with A holding 3 refs and B 2, A
							// gets 0 and B gets 3. The second loop must walk the keys in the same
							// order for this to hold.
							wr.Write(offset);
							wr.Write(count);
							offset += count;
						}
						global_counter++;
						progress = (global_counter*100)/totalcount;
						if(progress != prev_progress)
						{
							prev_progress = progress;
							if(aProgressHandler != null)
								aProgressHandler.progress(progress);
						}
					}
					foreach(object key in keys) // save indexes
					{
						if(!m_continue)
							throw new OperationCanceledException();
						arr = (ArrayList)anIndex[key];
						if(arr != null)
						{
							foreach(object item in arr)
							{
								deref = (DictEntryRef)item;
								wr.Write(deref.beg);
								wr.Write(deref.len);
							}
						}
						global_counter++;
						progress = (global_counter*100)/totalcount;
						if(progress != prev_progress)
						{
							prev_progress = progress;
							if(aProgressHandler != null)
								aProgressHandler.progress(progress);
						}
					}
				}
			}
			catch (Exception e1)
			{
				excp = e1;
			}
			if(wr != null)
			{
				try { wr.Close(); }
				catch(Exception) {}
			}
			if(excp != null)
			{
				// A partial file is deleted only when the error came from a stop; the error is
				// rethrown for createproc to record.
				if(!m_continue)
					File.Delete(anIdxFileName);
				throw excp;
			}
		}
		public Exception lastexcp { get { return m_lastexcp; } }

	}
}
