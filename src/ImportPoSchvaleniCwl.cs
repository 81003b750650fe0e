/*
 * Prepares an import dialog for exactly one record from a tab-separated text file chosen on the
 * client. Init copies the file into a server temp Import folder, which it empties first, and
 * collects organisation numbers and names from lines tagged O. SetParams then fills up to five
 * organisation parameter slots and hides the unused ones. CheckParams requires each filled slot to
 * hold an organisation.
 */
using static Noris.UI.DataForm;
using Noris.Srv;
using System;
using System.IO;
using System.Text;
using Noris.LCS.Base;
using Noris.Cyvelin.VD;

namespace Noris.Cyvelin.Synebex
{
	class ImportPoSchvaleniCwl: NrsCowley
	{
		Int32Array Orgs = new Int32Array();
		StringArray Orgnames = new StringArray();
		int OrgCount = 0;

		/// <summary>
		/// Returns 0 for text that does not parse. Commas become dots and spaces are removed before
		/// en-GB parsing, so "1 234,50" gives 1234.50, while "1,234.50" becomes "1.234.50" and
		/// gives 0.
		/// </summary>
		private decimal GetDecimal(string s)
		{
			decimal m;
			m = 0;
			try
			{
				s = s.Replace(",", ".");
				s = s.Replace(" ", "");
				m = Convert.ToDecimal(s, new System.Globalization.CultureInfo("en-GB"));
			}
			catch (Exception)
			{
				m = 0;
			}
			
			return m;
		}
		private string _FileName;
    protected override void Init(InitEventArgs e)
    {
			try
      {
        //Příprava dočasného adresáře pro práci se souborem
        //kontrola, zda je spuštěna funkce pro jeden záznam
           if (RecordNumbers.Count != 1) Message.Error("Funkce musí být spuštěna právě pro 1 záznam!");
        string[] FileNames = IOTunnel.File.OpenFileDialog(IOTunnel.Directory.GetTempDirectory(), "(*.txt)|*.txt", 0, false, false, "Vyber soubor");
				System.IO.FileInfo info = new System.IO.FileInfo(FileNames[0]);

				//Název souboru na serveru
				if (FileNames.Length > 1) Message.Error("Současně lze otevřít jen jeden soubor pro import");
				string FileRootName = Directories.GetTempDirectory("Import", false, true);

				FileRootName = FileRootName.Replace("\\\\", "\\");
				if (!System.IO.Directory.Exists(FileRootName))
				{
					System.IO.Directory.CreateDirectory(FileRootName);
				}
				else
				{
					//smazat obsah adresare, pro se soubory já nepotřebuji
					string[] files = System.IO.Directory.GetFiles(FileRootName);
					// The folder is emptied so that only the newly copied file is left in it.
					foreach (var item in files)
						System.IO.File.Delete(item);
				}
				_FileName = Path.Combine(FileRootName, info.Name);

				byte[] buffer = IOTunnel.File.Read(FileNames[0]);
				FileStream fs;

				fs = System.IO.File.Create(_FileName);
				fs.Write(buffer, 0, buffer.Length);
				fs.Close();

				//Procházení vstupního souboru
				using StreamReader file_cfg = new StreamReader(_FileName, System.Text.Encoding.GetEncoding(1250)); //ANSI
				string line = null;

				// On O lines field 1 must be an integer and field 4 must exist; a line that breaks
				// this ends the reading, and the catch below shows the exception text.
				while ((line = file_cfg.ReadLine()) != null)
				{
					string[] fields;

					fields = line.Split('\t');
					if (fields[0].Trim().Equals("O"))
					{
						Orgs.Add(Convert.ToInt32(fields[1]));
						Orgnames.Add(fields[4]);
					}
				}

				file_cfg.Close();

			}
      catch (Exception ex)
      {
        Message.Error(ex.Message);
      }

    }

		protected override void SetParams(SetParamsEventArgs e)
      {
				int i;
			// Slot numbers start at 1. An organisation number of 0 or less leaves that slot empty,
			// and CheckParams then demands a value for it.
			for (i = 0; i < Orgs.Count; i++)
			{
				string parname = Convert.ToString(i+1);
				Params.SetItem(0, "l_organizace"+ parname, Orgnames[i]);
				if(Orgs[i]>0)
				{
					Params.SetItem(0, "organizace"+ parname, Orgs[i]);
					Params.SetItem(0, "organizace"+ parname +"_nazev", SqlSelect.GetName(Orgs[i]));
				}
			}

			OrgCount = Orgs.Count;
			// Slots after the last organisation read, up to slot 5, are hidden. OrgCount is stored
			// above for CheckParams, so the loop there is empty until SetParams has run.
			for (i = OrgCount+1; i <= 5; i++)
			{
				Params.Form.ColumnInvisible("organizace"+i+"_nazev,l_organizace"+i, true);
			}
		}

		protected override void CheckParams(CheckParamsEventArgs e)
		{
			for (int i = 1; i <= OrgCount; i++)
			{
				if(Params.GetItemInt32(0, "organizace" + i, 0) == 0)
					Message.Error(i+". Organizace musí být zadána.");

			}
		}

		protected override void RelationData(RelationDataEventArgs e)
		{
			switch (e.RelationColumnName)
			{
				case "organizace1":
				case "organizace2":
				case "organizace3":
				case "organizace4":
				case "organizace5":
					e.FolderNumber = 50;
					break;
			}

		}
	}
}
