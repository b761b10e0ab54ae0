// Stand-in for Update.exe, the maker's updater and key site, which can't be had here.
// "Update.exe -key" reads update\keys.xml beside it (table Keys, column Num, as R43-02 writes it)
// and copies key{Num}.xml for each row from the folder named by the environment variable KEY_SITE
// (standing in for the key site) into Keys\public beside it. With no argument there is nothing
// to update.
using System;
using System.Data;
using System.IO;

namespace Update
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			if (args.Length == 0 || args[0] != "-key")
			{
				Console.WriteLine("Обновлений нет.");
				return 0;
			}
			string dir = Path.GetDirectoryName(typeof(Program).Assembly.Location);
			string site = Environment.GetEnvironmentVariable("KEY_SITE");
			DataSet ds = new DataSet();
			ds.ReadXml(Path.Combine(dir, "update", "keys.xml"));
			int copied = 0;
			foreach (DataRow row in ds.Tables["Keys"].Rows)
			{
				string name = "key" + row["Num"].ToString() + ".xml";
				string from = string.IsNullOrEmpty(site) ? null : Path.Combine(site, name);
				if (from != null && File.Exists(from))
				{
					Directory.CreateDirectory(Path.Combine(dir, "Keys", "public"));
					File.Copy(from, Path.Combine(dir, "Keys", "public", name), true);
					copied++;
				}
			}
			Console.WriteLine("Получено ключей: " + copied);
			return 0;
		}
	}
}
