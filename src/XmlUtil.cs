/*
 * Converts objects to and from XML with XmlSerializer. Save writes a file after keeping one .bak
 * copy. SaveWithXsd also writes a schema and points the document at it. Load reads from a file or
 * a stream with external resolution turned off. Dump and Restore round-trip objects through UTF-8
 * strings.
 */
using System;
using System.Text;

using System.Xml.Serialization;
using System.IO;
using System.Xml;

namespace Zalvalin.Basics
{
	public class XmlUtil
	{
		/// <summary>
		/// Writes the given object instance to XML.
		/// </summary>
		/// <param name="obj">The object instance to serialize. The type of this object must be serializable.</param>
		/// <param name="filename">The name of the file to write XML to.</param>
		public static void Save(object obj, string filename, Encoding encoding = null)
		{
			// An existing target is renamed to "<filename>.bak" before writing, and any older
			// backup is deleted first, so only one backup generation is kept.
			if (File.Exists(filename))
			{
				string filename2 = filename + ".bak";
				if (File.Exists(filename2))
				{
					File.Delete(filename2);
				}
				File.Move(filename, filename2);
			}

			if (encoding == null) encoding = Encoding.UTF8;
			XmlSerializer ser = new XmlSerializer(obj.GetType());

			using (XmlTextWriter writer = new XmlTextWriter(filename, encoding))
			{
				writer.Formatting = Formatting.Indented;
				ser.Serialize(writer, obj);
			}
		}

        public static void SaveWithXsd(object content, string fileName, Encoding encoding = null)
		{
			XmlReflectionImporter importer = new XmlReflectionImporter();
			XmlSchemas schemas = new XmlSchemas();
			XmlSchemaExporter exporter = new XmlSchemaExporter(schemas);
			Type type = content.GetType();
			XmlTypeMapping mapping = importer.ImportTypeMapping(type);
			exporter.ExportTypeMapping(mapping);
			// The schema is written beside the target with the same base name, so "settings.xml"
			// gets "settings.xsd". FileMode.Create overwrites any existing schema.
			string xsdName = Path.Combine(Path.GetDirectoryName(fileName), Path.GetFileNameWithoutExtension(fileName) + ".xsd");
			using (FileStream file = new FileStream(xsdName, FileMode.Create))
			{
				schemas[0].Write(file);
			}

			if (encoding == null) encoding = Encoding.UTF8;

			XmlSerializer ser = new XmlSerializer(content.GetType());
			using (MemoryStream stream = new MemoryStream())
			{
				// TypeUtil.SetValue sets a member called xsiSchemaLocation on content, as Config
				// declares, to reference the schema file by its bare name.
				TypeUtil.SetValue(content, "xsiSchemaLocation", String.Format("http://www.w3.org/2001/XMLSchema {0}", Path.GetFileName(xsdName)));
				XmlTextWriter writer = new XmlTextWriter(stream, encoding);
				writer.Formatting = Formatting.Indented;
				ser.Serialize(writer, content);

				// GetBuffer returns the stream's whole backing array, which can be longer than the
				// written data, so only stream.Length bytes are used afterwards.
				byte[] data = stream.GetBuffer();
				long length = stream.Length;
				// Only the first 200 bytes are searched, and only the first "xsi_" is changed. The
				// byte comparison relies on these letters being single bytes, as they are in the
				// UTF-8 default.
				for (int i = 0; i < Math.Min(length - 4, 200); i ++)
				{
					// xsi_schemaLocation -> xsi:schemaLocation
					if (data[i] == 'x' && data[i + 1] == 's' && data[i + 2] == 'i' && data[i + 3] == '_')
					{
						data[i + 3] = (byte)':';
						break;
					}
				}

				using (FileStream file = new FileStream(fileName, FileMode.Create))
				{
					file.Write(data, 0, (int)stream.Length);
				}
			}
		}

		/// <summary>
		/// Returns null when the file does not exist. The reader is closed in the finally block
		/// even if deserialization throws.
		/// </summary>
		public static object Load(Type type, string filename)
		{
			object value = null;
			if (File.Exists(filename))
			{
				XmlSerializer ser = new XmlSerializer(type);
				XmlTextReader reader = new XmlTextReader(filename);
				reader.XmlResolver = null;
				try
				{
					value = ser.Deserialize(reader);
				}
				finally
				{
					reader.Close();
				}
			}

			return value;
		}

		public static object Load(Type type, Stream input)
		{
			object value = null;
			XmlSerializer ser = new XmlSerializer(type);
			XmlTextReader reader = new XmlTextReader(input);
			reader.XmlResolver = null;
			try
			{
				value = ser.Deserialize(reader);
			}
			finally
			{
				reader.Close();
			}

			return value;
		}
		/// <summary>
		/// The object is serialized with the serializer's default encoding and the bytes are
		/// decoded as UTF-8. Only stream.Length bytes are decoded, not the full buffer.
		/// </summary>
		public static string Dump(object value)
		{
			XmlSerializer ser = new XmlSerializer(value.GetType());
			using (MemoryStream stream = new MemoryStream())
			{
				ser.Serialize(stream, value);
				stream.Flush();
				return Encoding.UTF8.GetString(stream.GetBuffer(), 0, (int)stream.Length);
			}
		}

		/// <summary>
		/// This is the inverse of Dump: the string is encoded to UTF-8 bytes and deserialized as
		/// type.
		/// </summary>
		public static object Restore(Type type, string xml)
		{
			XmlSerializer ser = new XmlSerializer(type);
			using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(xml)))
			{
				return ser.Deserialize(stream);
			}
		}
    }
}
