using System.Globalization;
using Game;
using Utils;

namespace Systems
{
	/// <summary>
	/// Imports the save of an older version: the whole tree stored as one JSON text under the
	/// "ROOT" key, each entry an object whose labels are the SGEntryType numbers ("0" valid, "1"
	/// name, "2" type, "3" value). Values of the plain groups become prefs keys of the same name,
	/// the match and setup groups go into the current tree, and the old key is then removed.
	/// </summary>
	public class LegacySaveManager : ILoggable
	{
		/// <summary>
		/// True when an old save was found and imported; the tree is then loaded and saved.
		/// </summary>
		public bool LoadLegacySave()
		{
			SaveManager saveManager = SaveManager.Instance;
			if (saveManager == null || !saveManager.HasKey(SaveItemName.ROOT_NAME))
			{
				return false;
			}

			string json = saveManager.GetString(SaveItemName.ROOT_NAME, string.Empty);
			saveManager.DeleteKey(SaveItemName.ROOT_NAME, false);

			if (string.IsNullOrEmpty(json))
			{
				saveManager.Save();
				return false;
			}

			SGEntry legacyRoot = null;
			SaveManager.ParseJsonSave(json, ref legacyRoot, true);

			// Groups stored as JSON by SaveManager are taken over as they are; every other group
			// gives its values to prefs.
			saveManager.RootGroup.Clear();
			Serializer.BuildInitialTree(saveManager.RootGroup);

			if (legacyRoot != null)
			{
				foreach (SGEntry group in legacyRoot.Items)
				{
					if (group.Type != SGType.sgGroup)
					{
						StoreValue(saveManager, group);
					}
					else if (saveManager.RootGroup.FindItem(group.Name) != null)
					{
						SGEntry current = saveManager.RootGroup.FindItem(group.Name);
						saveManager.RootGroup.RemoveItem(current);
						saveManager.RootGroup.AddItem(group);
					}
					else
					{
						foreach (SGEntry item in group.Items)
						{
							StoreValue(saveManager, item);
						}
					}
				}
			}

			if (this.IsLogEnabled())
			{
				this.Log("LegacySaveManager: old save imported");
			}

			StatisticsManager.Instance.Load();
			OnboardingManager.Instance.Load();
			saveManager.SaveGame();
			return true;
		}

		/// <summary>
		/// Reads one entry of the old form into group (allocated when null), children included.
		/// </summary>
		public static SGEntry ReadItem(JSONDataReader jsonReader, ref SGEntry group)
		{
			if (group == null)
			{
				group = new SGEntry();
			}

			string name;
			jsonReader.ReadOut(Label(SGEntryType.sgName), out name, string.Empty);
			group.Name = name;

			int type;
			jsonReader.ReadOut(Label(SGEntryType.sgType), out type, -1);
			group.Type = (SGType)type;

			string value = Label(SGEntryType.sgValue);
			switch (group.Type)
			{
				case SGType.sgBool:
					{
						bool boolValue;
						jsonReader.ReadOut(value, out boolValue, false);
						group.Value = boolValue;
						break;
					}
				case SGType.sgInt:
					{
						int intValue;
						jsonReader.ReadOut(value, out intValue, -1);
						group.Value = intValue;
						break;
					}
				case SGType.sgUInt64:
					{
						long longValue;
						jsonReader.ReadOut(value, out longValue, -1L);
						group.Value = longValue;
						break;
					}
				case SGType.sgString:
					{
						string stringValue;
						jsonReader.ReadOut(value, out stringValue, string.Empty);
						group.Value = stringValue;
						break;
					}
				case SGType.sgGroup:
					{
						int arraySize = jsonReader.BeginArray(value, null);
						if (arraySize > 0)
						{
							for (int i = 0; i < arraySize; i++)
							{
								SGEntry entry = null;
								ReadItem(jsonReader, ref entry);
								group.AddItem(entry);

								jsonReader.GoToNextArrayElement();
							}
							jsonReader.EndArray();
						}
						break;
					}
			}

			bool valid;
			jsonReader.ReadOut(Label(SGEntryType.sgValid), out valid, true);
			group.Valid = valid;
			return group;
		}

		private static string Label(SGEntryType part)
		{
			return ((int)part).ToString(CultureInfo.InvariantCulture);
		}

		private static void StoreValue(SaveManager saveManager, SGEntry item)
		{
			if (!item.Valid || item.Value == null || string.IsNullOrEmpty(item.Name))
			{
				return;
			}

			switch (item.Type)
			{
				case SGType.sgInt:
					saveManager.SetInt(item.Name, (int)item.Value, false);
					break;
				case SGType.sgUInt64:
					saveManager.SetLong(item.Name, (long)item.Value, false);
					break;
				case SGType.sgBool:
					saveManager.SetBool(item.Name, (bool)item.Value, false);
					break;
				case SGType.sgString:
					saveManager.SetString(item.Name, (string)item.Value, false);
					break;
			}
		}
	}
}
