/*
 * Loads and saves entities as XML with XmlSerializer. Unlike the JSON base, any read or parse
 * error is logged and yields a new empty entity instead of throwing.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Scorpion.Entities;
using UnityEngine;

public abstract class ContainerBaseXML<T> : ContainerBase<T> where T : IRepairable, new() {
	public override T Deserialize () {
		if (!File.Exists (FilePath)) {
			return new T (); 
		}

		XmlSerializer serializer = new XmlSerializer(typeof(T));
		// Opens the file with ReadWrite sharing, and ignores DTDs with no resolver so external
		// references are not fetched.
		using (FileStream s = new FileStream (FilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) {
			try {
				XmlReaderSettings readerSettings = new XmlReaderSettings () {
					DtdProcessing = DtdProcessing.Ignore,
					XmlResolver = null,
				};

				using (XmlReader reader = XmlReader.Create (s, readerSettings)) {
					T entity = (T)serializer.Deserialize (reader);
					if (entity.Repair(this)) {
						IsDirty = true;
					}
					return entity;
				}
			} catch (Exception e) {
				Debug.LogWarning ("Cannot parse " + FilePath + ": " + e.Message);
				return new T ();
			}
		}
	}

	public override byte[] Serialize () {
		XmlSerializer serializer = new XmlSerializer(typeof(T));
		using (UTF8StringWriter stream = new UTF8StringWriter()) {
			XmlWriterSettings settings = new XmlWriterSettings () {
				Indent = true,
				Encoding = Encoding.UTF8,
			};

			using (XmlWriter wr = XmlWriter.Create (stream, settings)) {
				serializer.Serialize (wr, Data);
				return Encoding.UTF8.GetBytes (stream.ToString());
			}
		}
	}
}

/// <summary>
/// Reports UTF-8 so that the XML declaration written through it says UTF-8 instead of a plain
/// StringWriter's UTF-16.
/// </summary>
public class UTF8StringWriter : StringWriter
{
	public override Encoding Encoding
	{
		get
		{
			return System.Text.Encoding.UTF8;
		}
	}
}
