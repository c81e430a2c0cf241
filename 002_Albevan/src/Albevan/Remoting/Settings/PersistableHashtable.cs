/*
 * A Hashtable that loads itself from a per-user, per-assembly isolated storage file when
 * constructed and writes itself back on Save, using BinaryFormatter both ways. The file name comes
 * from the entry assembly's name, so every instance in one application shares one file.
 */
using System;
using System.Collections;
using System.IO.IsolatedStorage;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Reflection;

namespace Albevan.Remoting.Settings
{
	/// <summary>
	/// Summary description for PersistableHashtable.
	/// </summary>
	[Serializable]
	public class PersistableHashtable:Hashtable
	{
		private string settingsFileName=Assembly.GetEntryAssembly().GetName().Name+".dat";
		public PersistableHashtable()
		{
			this.LoadData();
		}
		protected PersistableHashtable(SerializationInfo info, StreamingContext context): base(info, context)
		{}

		private void LoadData()
		{
			IsolatedStorageFile isoStore=  
				IsolatedStorageFile.GetStore(IsolatedStorageScope.User | IsolatedStorageScope.Assembly, null, null); 
			if (isoStore.GetFileNames(settingsFileName).Length == 0)
				return;
			
			Stream stream = new IsolatedStorageFileStream(settingsFileName, FileMode.OpenOrCreate, isoStore); 
			
			if (stream != null)
			{
				try
				{
					IFormatter formatter = new BinaryFormatter();
					Hashtable hash=(Hashtable)formatter.Deserialize(stream);
					// Entries are copied into this instance, not swapped in. On ReLoad, keys
					// absent from the file keep their in-memory values and keys present in it are
					// overwritten.
					foreach (DictionaryEntry de in hash)
					{
						this[de.Key]=de.Value; 
					}
				}
				finally
				{
					stream.Close();
				}
			}
		}

		public void ReLoad()
		{
			this.LoadData();
		}

		public void Save()
		{
			IsolatedStorageFile isoStore=  
				IsolatedStorageFile.GetStore(IsolatedStorageScope.User | IsolatedStorageScope.Assembly, null, null); 
			Stream settingsStream = new IsolatedStorageFileStream(settingsFileName,  
				FileMode.Create, isoStore); 
			if (settingsStream != null)
			{
				try
				{
					IFormatter formatter = new BinaryFormatter();
					// FileMode.Create truncates any earlier file, so the file holds exactly this
					// table's current contents.
					formatter.Serialize(settingsStream,this);
				}
				finally
				{
					settingsStream.Close(); 
				}
			}		
		}

	}
}
