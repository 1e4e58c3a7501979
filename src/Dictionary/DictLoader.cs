/*
 * Turns three raw byte blobs for one dictionary type and category into int arrays: the address
 * mapping, the node data and the starting-node addresses. Load fetches each blob from the
 * DictionariesUpdater singleton and decodes it with a BinaryReader. The arrays stay held until
 * Unload clears them. Dict.Init reads the three properties right after Load, and IsLoaded reports
 * true only when all three are set.
 */
using UnityEngine;

using cyteria.bellevo.framework;

namespace Dictionary
{
	public class DictLoader : ILoggable
	{
		public enum DictFileType
		{
			addr = 0,
			dict,
			startingNodeAddr,
		}

		private int[] _addrData;
		private int[] _dictData;
		private int[] _startingNodeAddrData;

		public DictLoader()
		{
			_addrData = null;
			_dictData = null;
			_startingNodeAddrData = null;	
		}

		/// <summary>
		/// Calling Load again without Unload only logs a warning, then replaces all three arrays.
		/// </summary>
		public void Load(DictType dictType, DictCategory dictCat)
		{
			// Happens due to Unity asset cache
			if(this.IsLogEnabled() && IsLoaded()) 
			{ this.LogWarning("WARNING: DictLoader::Load() - Dictionary already loaded."); }

			LoadAddrData(dictType, dictCat);
			LoadDictData(dictType, dictCat);
			LoadSNAData(dictType, dictCat);
		}

		public void Unload()
		{
			_addrData = null;
			_dictData = null;
			_startingNodeAddrData = null;
		}

		public bool IsLoaded()
		{
			return (_addrData != null && _dictData != null && _startingNodeAddrData != null);
		}

		public int[] AddrData
		{
			get { return _addrData; }
		}

		public int[] DictData
		{
			get { return _dictData; }
		}

		public int[] StartingNodeAddrData
		{
			get { return _startingNodeAddrData; }
		}

		private void LoadAddrData(DictType dictType, DictCategory dictCat)
		{
			_addrData = LoadData(dictType, dictCat, DictFileType.addr);
		}

		private void LoadDictData(DictType dictType, DictCategory dictCat)
		{
			_dictData = LoadData(dictType, dictCat, DictFileType.dict);
		}

		private void LoadSNAData(DictType dictType, DictCategory dictCat)
		{
			_startingNodeAddrData = LoadData(dictType, dictCat, DictFileType.startingNodeAddr);
		}

		private int[] LoadData(DictType dictType, DictCategory dictCat, DictFileType dictFileType)
		{
			byte[] data = Singleton<Systems.DictionariesUpdater>.Instance.GetDictData(dictType, dictCat, dictFileType);

			int[] retVal = null;

			using (System.IO.Stream inputStream = new System.IO.MemoryStream(data))
			{
				// Integer division drops trailing bytes: a 10-byte blob yields 2 ints, and its
				// last 2 bytes are never read.
				long sizeInttoLoad = inputStream.Length / 4;

				using (System.IO.BinaryReader binaryReader = new System.IO.BinaryReader(inputStream))
				{
					retVal = new int[sizeInttoLoad];

					for (long i = 0; i < sizeInttoLoad; i++)
					{
						// BinaryReader reads each int as 4 little-endian bytes.
						retVal[i] = binaryReader.ReadInt32();
					}
				}
			}
			
			return retVal;
		}    
	}
}
