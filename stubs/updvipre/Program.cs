// Stand-in for updvipre.exe, the anti-virus vendor's tool that applies definition differentials
// to an unpacked definitions folder (AuDiff's "vendor" method). The vendor's format is not
// available here, so this one is plain: the patch folder holds one sub-folder per version,
// named by its number, whose files replace or join those of the definitions folder.
// Usage: updvipre "<patch folder>" "<definitions folder>" <first version> <last version>
// Exit code 0 when every version from first to last was applied, 1 otherwise.
using System;
using System.IO;

class Program
{
	static int Main(string[] args)
	{
		uint first, last;
		if (args.Length != 4 || !uint.TryParse(args[2], out first) || !uint.TryParse(args[3], out last)
			|| first > last || !Directory.Exists(args[1]))
		{
			Console.Error.WriteLine("usage: updvipre <patch folder> <definitions folder> <first version> <last version>");
			return 1;
		}
		for (uint v = first; v <= last; v++)
		{
			string dir = Path.Combine(args[0], v.ToString());
			if (!Directory.Exists(dir))
			{
				Console.Error.WriteLine("differential missing: " + dir);
				return 1;
			}
			foreach (string f in Directory.GetFiles(dir))
				File.Copy(f, Path.Combine(args[1], Path.GetFileName(f)), true);
		}
		return 0;
	}
}
