/*
 * Maps the HAL "_embedded" object, whose "downloads" array becomes KioskFiles;
 * KioskFilesPage.Embedded appends that list to its own.
 */
#nullable enable
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DorleVan.Shared.Models.KioskFiles
{
	public class KioskFilesPageEmbedded
	{
		public KioskFilesPageEmbedded()
		{
		}

		public KioskFilesPageEmbedded(IList<KioskFile>? kioskFiles = null)
		{
			KioskFiles = kioskFiles;
		}

		[JsonProperty("downloads")]
		public IList<KioskFile>? KioskFiles { get; private set; }
	}
}
