// Stand-in for the device database that Postprocessing reads its interface texts from, which
// can't be had here: the text regions come from the plain data file interface-texts.txt (one
// region's text a line) in the working folder.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TorleTec.Rqa.Db.Model.EmbeddedDevice.Regions;

namespace TorleTec.Rqa.Db.Model.EmbeddedDevice.Regions
{
	public class FeatureRegion
	{
	}

	public class TextRegion : FeatureRegion
	{
		public string Text;
	}
}

namespace TorleTec.Rqa.Db.Context
{
	public class RqaContext
	{
		public List<FeatureRegion> FeatureRegions = File.ReadAllLines("interface-texts.txt").Select(x => (FeatureRegion)new TextRegion { Text = x }).ToList();
	}
}
