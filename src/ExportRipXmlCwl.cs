/*
 * Exports RIP XML for each selected record. Each record is loaded into its own ZakazkyInst, which
 * is disposed afterwards. The target directory is read from the configuration item
 * adresar_pro_xml_rip, and an error is reported when it is empty or does not exist.
 * XmlRipCreate(false) is then called. Init sizes the progress bar to the record count, and each
 * record advances it by one.
 */
using System;
using System.Linq;
using Noris.Srv;


namespace Noris.Cyvelin.Synebex
{
	/// <summary>
	/// Cowley export RIP xml.
	/// </summary>
	public class ExportRipXmlCwl : NrsCowley
	{
		protected override void Init(InitEventArgs e)
		{
			Progress.Init(0, RecordNumbers.Count);
		}

		/// <summary>
		/// Exportuje RIP xml.
		/// </summary>
		public void ExportRipXml()
		{
			foreach (int recId in RecordNumbers)
			{
				using (ZakazkyInst zak1 = (ZakazkyInst)NrsInstance.GetInstance(RecordNumbersClassNumber))
				{
					zak1.Retrieve(recId);
					string file = zak1.Configuration.GetItem<string>("adresar_pro_xml_rip");

					if (string.IsNullOrEmpty(file)) Message.Error("V konfiguraci zakázek není vyplněn Adresář pro XML RIP.");
					if (!System.IO.Directory.Exists(file)) Message.Error("Adresář pro XML RIP vyplněný v konfiguraci zakázek je nedostupný.");

					zak1.XmlRipCreate(false);
				}
				
				Progress.DoProgressRelative(1);
			}
		}
	}
}
