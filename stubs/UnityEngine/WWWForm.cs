// Stand-in for Unity's WWWForm: builds real form-urlencoded or multipart bodies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace UnityEngine
{
	public class WWWForm
	{
		readonly List<string> m_names = new List<string>();
		readonly List<byte[]> m_values = new List<byte[]>();
		readonly List<string> m_fileNames = new List<string>();
		readonly List<string> m_types = new List<string>();
		readonly string m_boundary = Guid.NewGuid().ToString("N");
		bool m_multipart;
		Hashtable m_headers;

		public void AddField(string fieldName, string value) { Add(fieldName, Encoding.UTF8.GetBytes(value ?? ""), null, "text/plain; charset=\"utf-8\""); }

		public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }

		public void AddBinaryData(string fieldName, byte[] contents, string fileName = null)
		{
			m_multipart = true;
			Add(fieldName, contents, fileName ?? fieldName + ".dat", "application/octet-stream");
		}

		void Add(string name, byte[] value, string fileName, string type)
		{
			m_names.Add(name);
			m_values.Add(value);
			m_fileNames.Add(fileName);
			m_types.Add(type);
		}

		// The caller may add its own headers; Content-Type is kept in step with the body kind.
		public Hashtable headers
		{
			get
			{
				if (m_headers == null) m_headers = new Hashtable();
				m_headers["Content-Type"] = m_multipart ? "multipart/form-data; boundary=\"" + m_boundary + "\"" : "application/x-www-form-urlencoded";
				return m_headers;
			}
		}

		public byte[] data
		{
			get
			{
				var body = new MemoryStream();
				for (int i = 0; i < m_names.Count; i++)
				{
					if (!m_multipart)
					{
						string pair = (i > 0 ? "&" : "") + WebUtility.UrlEncode(m_names[i]) + "=" + WebUtility.UrlEncode(Encoding.UTF8.GetString(m_values[i]));
						Write(body, pair);
						continue;
					}
					Write(body, "--" + m_boundary + "\r\nContent-Type: " + m_types[i] + "\r\nContent-disposition: form-data; name=\"" + m_names[i] + "\""
						+ (m_fileNames[i] != null ? "; filename=\"" + m_fileNames[i] + "\"" : "") + "\r\n\r\n");
					body.Write(m_values[i], 0, m_values[i].Length);
					Write(body, "\r\n");
				}
				if (m_multipart) Write(body, "--" + m_boundary + "--\r\n");
				return body.ToArray();
			}
		}

		static void Write(MemoryStream s, string text)
		{
			byte[] b = Encoding.UTF8.GetBytes(text);
			s.Write(b, 0, b.Length);
		}
	}
}
