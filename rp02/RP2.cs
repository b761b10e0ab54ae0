/*
 * Holds an RP#02 radio's channel list and range, and converts them to and from 512-byte memory
 * segments, XML, and the block that gets signed. Segments 5, 4 and 3 carry 32 channel slots each,
 * and segment 2 carries the range. Check clamps loaded data to valid values. Encode must receive
 * segment 5, then 4, then 3, because each call trims the list back to its own start before
 * appending.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace rp02
{
	/// <summary>
	/// Установки радиостанции RP#02: каналы и диапазон частот
	/// </summary>
	public class RP2
	{
		/// <summary>
		/// Канал: частоты приёма и передачи в Гц
		/// </summary>
		public class Channel
		{
			public int Rx;
			public int Tx;
			public Channel(int rx, int tx)
			{
				Rx = rx;
				Tx = tx;
			}
		}
		/// <summary>
		/// Диапазон: нижняя граница, две границы поддиапазонов, верхняя граница (x5), МГц
		/// </summary>
		public class Settings
		{
			public int[] frrange = new int[8];
		}

		public const int MaxChannels = 96;
		public List<Channel> chn = new List<Channel>();
		public Settings st = new Settings();

		/// <summary>
		/// Приводит установки к допустимым
		/// </summary>
		public void Check()
		{
			// Any zero boundary replaces the whole range with the default. A zero comes from a
			// fresh object or from a 0xFF segment byte.
			if (Array.IndexOf(st.frrange, 0) >= 0)
			{
				st.frrange = new int[] {145, 149, 165, 174, 174, 174, 174, 174};
			}
			if (chn.Count > MaxChannels)
			{
				chn.RemoveRange(MaxChannels, chn.Count - MaxChannels);
			}
			// With the default range, a channel at 140000000 Hz becomes 145000000 and one at
			// 180000000 becomes 174000000.
			int lo = st.frrange[0] * 1000000, hi = st.frrange[7] * 1000000;
			foreach (Channel c in chn)
			{
				c.Rx = Math.Min(Math.Max(c.Rx, lo), hi);
				c.Tx = Math.Min(Math.Max(c.Tx, lo), hi);
			}
		}

		/// <summary>
		/// Читает сегмент памяти станции
		/// </summary>
		public void Encode(int seg, byte[] data)
		{
			switch (seg)
			{
			case 5:
			case 4:
			case 3:
				// Segment 5 starts at channel 0, segment 4 at 32, and segment 3 at 64.
				int first = (5 - seg) * 32;
				if (chn.Count > first)
				{
					chn.RemoveRange(first, chn.Count - first);
				}
				for (int i = 0; i < 32; i++)
				{
					bool used = false;
					for (int j = 0; j < 16; j++)
					{
						// A 16-byte slot counts as a channel if any of its bytes differs from
						// 0xFF. Empty slots are skipped, so later channels move up.
						used |= data[i * 16 + j] != 0xFF;
					}
					if (used)
					{
						// Rx is read from bytes 0-3 of the slot and Tx from bytes 4-7, in
						// BitConverter's byte order.
						chn.Add(new Channel(BitConverter.ToInt32(data, i * 16), BitConverter.ToInt32(data, i * 16 + 4)));
					}
				}
				break;

			case 2:
				for (int i = 0; i < 8; i++)
				{
					// 0xFF marks an unset boundary and is stored as 0, so Check will restore the
					// defaults.
					st.frrange[i] = data[i] == 0xFF ? 0 : data[i];
				}
				break;
			}
		}

		/// <summary>
		/// Формирует сегмент памяти станции
		/// </summary>
		public byte[] Decode(int seg)
		{
			// Filling with 0xFF makes unused slots and bytes read as empty in Encode.
			byte[] data = new byte[seg == 0x200 ? 128 : 512];
			for (int i = 0; i < data.Length; i++)
			{
				data[i] = 0xFF;
			}
			switch (seg)
			{
			case 5:
			case 4:
			case 3:
				int first = (5 - seg) * 32;
				for (int i = 0; i < 32 && first + i < chn.Count; i++)
				{
					BitConverter.GetBytes(chn[first + i].Rx).CopyTo(data, i * 16);
					BitConverter.GetBytes(chn[first + i].Tx).CopyTo(data, i * 16 + 4);
				}
				break;

			case 2:
				for (int i = 0; i < 8; i++)
				{
					data[i] = (byte)st.frrange[i];
				}
				DateTime now = DateTime.Now;
				data[250] = 0;
				data[251] = 0;
				data[252] = (byte)now.Day;
				data[253] = (byte)now.Month;
				data[254] = (byte)now.Year;
				data[255] = (byte)(now.Year >> 8);
				break;

			case 0x200:
				data[0] = (byte)chn.Count;
				data[1] = 0x02;
				break;
			}
			return data;
		}

		/// <summary>
		/// Данные, которые подписываются: сегменты 5, 4, 3 и первые 256 байт сегмента 2
		/// </summary>
		public byte[] GetAlldata()
		{
			// The result is 1792 bytes: channel segments at offsets 0, 512 and 1024, then 256
			// bytes of segment 2. Those 256 bytes include the date that Decode stamps, so the
			// result changes with the current date.
			byte[] res = new byte[512 * 3 + 256];
			Decode(5).CopyTo(res, 0);
			Decode(4).CopyTo(res, 512);
			Decode(3).CopyTo(res, 1024);
			Array.Copy(Decode(2), 0, res, 1536, 256);
			return res;
		}

		/// <summary>
		/// Читает установки из XML; отрицательный результат, если значение не прочитано
		/// </summary>
		public int LoadXML(XmlNode radio)
		{
			int res = 0;
			foreach (XmlNode nd in radio.ChildNodes)
			{
				try
				{
					if (nd.Name == "Range")
					{
						string[] v = nd.InnerText.Split(',');
						for (int i = 0; i < 8; i++)
						{
							// Fewer than eight values throws, which is caught and yields -1, with
							// only the leading values updated.
							st.frrange[i] = int.Parse(v[i], CultureInfo.InvariantCulture);
						}
					}
					else if (nd.Name == "Channel")
					{
						// Channels are appended to the existing list. A missing or bad attribute
						// yields -1 and skips that node.
						chn.Add(new Channel(int.Parse(nd.Attributes["Rx"].Value, CultureInfo.InvariantCulture), int.Parse(nd.Attributes["Tx"].Value, CultureInfo.InvariantCulture)));
					}
				}
				catch (Exception)
				{
					res = -1;
				}
			}
			Check();
			return res;
		}

		/// <summary>
		/// Записывает установки в XML
		/// </summary>
		public void SaveXML(XmlDocument doc, ref XmlElement radio)
		{
			// A new element is returned through radio, and the caller must attach it to the
			// document.
			radio = doc.CreateElement("Radiostation");
			radio.SetAttribute("type", "RP#");
			radio.SetAttribute("version", "2");
			XmlElement el = doc.CreateElement("Range");
			// The values are comma-joined in the invariant culture, the form that LoadXML splits.
			el.InnerText = string.Join(",", Array.ConvertAll(st.frrange, f => f.ToString(CultureInfo.InvariantCulture)));
			radio.AppendChild(el);
			foreach (Channel c in chn)
			{
				el = doc.CreateElement("Channel");
				el.SetAttribute("Rx", c.Rx.ToString(CultureInfo.InvariantCulture));
				el.SetAttribute("Tx", c.Tx.ToString(CultureInfo.InvariantCulture));
				radio.AppendChild(el);
			}
		}
	}
}
