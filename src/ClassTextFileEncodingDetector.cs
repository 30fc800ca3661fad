using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Windows.Storage;

namespace PhysicalTherapyExercises
{
	public static class ClassTextFileEncodingDetector
	{
		static readonly byte[] utf8Bom = { 0xEF, 0xBB, 0xBF };

		// UTF-8 when the file is UTF-8, with its BOM dropped from the file; null when it should be read as ANSI
		public static async Task<Encoding> DetectTextFileEncoding(StorageFile file)
		{
			var buffer = await FileIO.ReadBufferAsync(file);
			var bytes = new byte[buffer.Length];
			using (var dataReader = Windows.Storage.Streams.DataReader.FromBuffer(buffer))
			{
				dataReader.ReadBytes(bytes);
			}

			// A leading BOM is removed from the file itself before UTF-8 is returned, so later
			// reads never see it.
			if (bytes.Take(3).SequenceEqual(utf8Bom))
			{
				await FileIO.WriteBytesAsync(file, bytes.Skip(3).ToArray());
				return Encoding.UTF8;
			}

			try
			{
				// The throwing decoder rejects invalid bytes; empty or ASCII-only files pass and
				// count as UTF-8.
				new UTF8Encoding(false, true).GetString(bytes);
				return Encoding.UTF8;
			}
			catch (DecoderFallbackException)
			{
				return null;
			}
		}
	}
}
