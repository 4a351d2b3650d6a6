// Stand-in for the OrganicBit.Zip library (no registry serves it): the ZipReader and ZipEntry
// members that classes.Extract and classes.extractHTPasswd call, handing on to System.IO.Compression.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace OrganicBit.Zip
{
	public class ZipEntry
	{
		internal ZipEntry(ZipArchiveEntry entry) { Entry = entry; }
		internal ZipArchiveEntry Entry { get; }
		public string Name => Entry.FullName;
		public bool IsDirectory => Entry.FullName.EndsWith("/");
	}

	public class ZipReader
	{
		private readonly FileStream file;
		private readonly ZipArchive archive;
		private int index = -1;
		private Stream data;

		public ZipReader(string fileName)
		{
			file = File.OpenRead(fileName);
			archive = new ZipArchive(file, ZipArchiveMode.Read, true);
		}

		// The archive comment, read from the end-of-central-directory record.
		public string Comment
		{
			get
			{
				byte[] tail = new byte[(int)Math.Min(file.Length, 65557)];
				file.Seek(-tail.Length, SeekOrigin.End);
				file.Read(tail, 0, tail.Length);
				for (int i = tail.Length - 22; i >= 0; i--)
					if (tail[i] == 0x50 && tail[i + 1] == 0x4b && tail[i + 2] == 5 && tail[i + 3] == 6)
						return Encoding.ASCII.GetString(tail, i + 22, Math.Min(tail[i + 20] | tail[i + 21] << 8, tail.Length - i - 22));
				return "";
			}
		}

		public ZipEntry Current => new ZipEntry(archive.Entries[index]);

		public bool MoveNext()
		{
			data?.Close();
			data = null;
			return ++index < archive.Entries.Count;
		}

		public int Read(byte[] buffer, int offset, int count)
		{
			if (data == null)
				data = archive.Entries[index].Open();
			return data.Read(buffer, offset, count);
		}

		public void Close()
		{
			data?.Close();
			archive.Dispose();
			file.Close();
		}
	}
}
