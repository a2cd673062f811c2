/*
 * For each key in the map, reads the package entry at the key's path and appends its bytes to the
 * document's ExternalLinkBlobs. The key is cast to SheetPageSetup and its t is set to the new
 * blob's index; keys whose entry is missing are skipped.
 */
using System.Collections.Generic;
using System.IO;

namespace GrapeCity.Documents.Excel
{
	internal static class PictureLoader
	{
		internal static void LoadImages(IPackage package, SpreadsheetDocument document, Dictionary<object, string> pictureTargets)
		{
			foreach (object key in pictureTargets.Keys)
			{
				IPackageEntry entry = package.GetEntry(pictureTargets[key]);
				if (entry != null)
				{
					using (Stream stream = entry.Open())
					{
						document.ExternalLinkBlobs.Add(XmlEscaping.ReadAllBytes(stream));
					}
					((SheetPageSetup)key).t = document.ExternalLinkBlobs.Count - 1;
				}
			}
		}
	}
}
