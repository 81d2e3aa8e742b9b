/*
 * Loads a binary word index on a background thread and answers lookups by reading dictionary
 * entries from a separate data file. The constructor starts readObj, which reads the index header,
 * which names the dictionary file, and then every key with its pair of integers into a Hashtable,
 * reporting progress and finally ready. get uppercases the word, finds its pair and uses it to
 * locate 6-byte records after the key table, each giving an entry's offset and length in the
 * dictionary file. getre runs a pattern over all keys and gathers their entries through get.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Threading;
using System.Text.RegularExpressions;

namespace dict
{
	public class DictIndex:IDisposable
	{		
		private Thread m_thr;		
		private String m_dictfilename;
		private String m_filename;
		private Hashtable m_index;
		private IProgress m_progresshandler;
		
		private BinaryReader m_indexfilereader;
		private Stream	m_dictfilestream;
		/// <summary>
		/// Stays -1 until every key has been read; get returns null while it is not positive, so
		/// lookups wait for a complete load.
		/// </summary>
		private long m_arraybegin;
		
		/// <summary>
		/// Cleared by stop; once false, readObj no longer calls ready.
		/// </summary>
		private bool m_goon;

		/**构造函数*/
		public DictIndex(string anIdxFileName, IProgress aProgressHandler)
		{		
			m_dictfilestream = null;
			m_indexfilereader = null;
			m_index = null;
			m_dictfilename = String.Empty;
			
			m_filename = anIdxFileName;
			m_progresshandler = aProgressHandler;
			m_arraybegin = -1;
			m_goon = true;
			
			// m_index is assigned early in readObj, before its keys are all added.
			m_thr = new Thread( new ThreadStart(readObj));
			m_thr.Start();
		}
		
		~DictIndex()
		{
			Dispose();
		}
		
		/// <summary>
		/// Join waits until readObj has finished.
		/// </summary>
		public void stop()
		{
			m_goon = false;

			if( m_thr != null )
			{
				m_thr.Join();
				m_thr = null;
			}
		}		
				
		public string[] get(String keyword)
		{
			string[] strret = null;
			try 
			{
				if( keyword != null && m_index != null && m_arraybegin > 0 )
				{
					int[] entryref = (int[]) m_index[ keyword.ToUpper() ];
					if( entryref != null )
					{			
						// Each record is an Int32 offset plus an Int16 length, so 6 bytes; with
						// entryref[0] = 10 the reader seeks to m_arraybegin + 60.
						long index = m_arraybegin + entryref[0] * 6;
						int wordc = entryref[1] ;
						if( wordc > 0 )
						{
							// The readers are opened on first use and stay open for later calls
							// until Dispose.
							if( m_indexfilereader == null )
								m_indexfilereader = new BinaryReader( File.OpenRead( m_filename ));
							m_indexfilereader.BaseStream.Position = index;
							if( m_dictfilestream == null )
								m_dictfilestream = File.OpenRead( m_dictfilename ); 
					
							strret = new string[wordc];
							DictEntryRef er;
							for( int i = 0 ; i < wordc ; ++ i )
							{		
								long offset = m_indexfilereader.ReadInt32();
								// The stored length is one less than the span read, so a stored
								// length of 9 gives end = offset + 10.
								long end = offset + m_indexfilereader.ReadInt16() + 1;
								er = new DictEntryRef( offset, end );
								strret[i] = er.read( m_dictfilestream );
							}
						}
					}
				}
			}
			catch( Exception ){}
			// Null means not loaded, unknown word, no entries, or any exception along the way.
			return strret;
		}
		
		public string[] getre(String keywordre)
		{
			// find the match words
			Regex r;
			
			ArrayList matchwords = new ArrayList();
			if( m_index != null && keywordre != null )
			{
				// The keys are uppercase, so matching ignores case; the pattern stays as typed, as
				// uppercasing it would turn escapes such as \w into their opposites.
				r = new Regex( keywordre, RegexOptions.IgnoreCase );
				foreach( Object o in m_index.Keys )
					if( r.IsMatch( o.ToString() ) )
						matchwords.Add(o);				
			}
			// set the results
			string[] strret = new string[DictImport.MAXENTRIES];
			int strc = 0;
			string[] strtemp;
			foreach( Object o in matchwords )
			{
				if( strc >= DictImport.MAXENTRIES ) break;
				strtemp = get( o.ToString() );
				if( strtemp != null )
				{
					for( int i = 0 ; i < strtemp.Length && strc < DictImport.MAXENTRIES ; ++ i )
					{
						strret[ strc ] = strtemp[i];
						strc += 1;
					}
				}
			}
			// cut off
			if( strc < DictImport.MAXENTRIES )
			{
				strtemp = strret;
				strret = new string[strc];
				Array.Copy( strtemp,strret,strc );
				strtemp = null;
			}
			return strret;
		}
		
		private void readObj()
		{
			BinaryReader indexreader = null;
			Exception readerror = null;
			String key;
			byte[] buff = new byte[256];
			int[] value;
			try
			{				
				indexreader = new BinaryReader( File.OpenRead( m_filename ));
				int count = indexreader.ReadInt32();
				m_index = new Hashtable(count);
				
				// The header holds the key count, then the length-prefixed dictionary file name.
				int bufflen = indexreader.ReadInt32();
				if( bufflen > buff.Length )
					buff = new byte[bufflen];
				bufflen = indexreader.Read( buff, 0, bufflen );
				
				m_dictfilename = DictEntryRef.DICT_ENCODING.GetString( buff, 0, bufflen );
				// A missing stored path is retried by file name in the index's folder, then in
				// Utils.Exedir.
				if( !File.Exists( m_dictfilename ) )
				{
					String dictname = Path.GetFileName( m_dictfilename );
					String searchdir = Path.GetDirectoryName(m_filename);
					m_dictfilename = Path.Combine( searchdir, dictname );
					if( !File.Exists( m_dictfilename ) )
					{
						searchdir = Utils.Exedir;
						m_dictfilename = Path.Combine( searchdir, dictname );
					}
				}
				
				int newprogress = 0;
				
				for( int i = 1 ; i <= count ; ++ i )
				{
					bufflen = indexreader.ReadInt32();
					if( bufflen > buff.Length )
						buff = new byte[bufflen];
					
					bufflen = indexreader.Read( buff, 0, bufflen );
					key = DictEntryRef.DICT_ENCODING.GetString( buff, 0, bufflen );
					value = new int[2];
					value[0] = indexreader.ReadInt32();
					value[1] = indexreader.ReadInt32();
					m_index.Add( key, value );
					// progress
					int newpro = i*100 / count;
					if( newpro != newprogress )
					{
						newprogress = newpro;
						if( m_progresshandler != null )
							m_progresshandler.progress( newpro );
					}
				}
				m_arraybegin = indexreader.BaseStream.Position;
			}
			catch( Exception e )
			{
				readerror = e;
			}
			if( indexreader != null )
			{
				try{
				indexreader.Close();
				}catch( Exception ){}
			}
			
			// Success gives ready(null); a failure gives the exception text instead.
			if( m_progresshandler != null )
			{
				if( readerror == null ){
					if( m_goon ) m_progresshandler.ready(null);
				}else{
					if( m_goon ) m_progresshandler.ready(readerror.ToString());
				}
			}
		}
		
		/// <summary>
		/// Stops the loader first, then closes the lookup streams and drops the index, so later get
		/// calls return null.
		/// </summary>
		public void Dispose()
		{
			stop();
			if( m_indexfilereader != null )
			{
				try{
					m_indexfilereader.Close();
				}catch(Exception){}
				m_indexfilereader = null;
			}
			if(m_dictfilestream != null)
			{
				try{
					m_dictfilestream.Close();
				}catch(Exception){}
				m_dictfilestream = null;
			}
			if( m_index != null )
			{
				m_index.Clear();
				m_index = null;
			}
		}
	}
}
