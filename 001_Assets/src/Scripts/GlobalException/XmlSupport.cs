/*
 * Serialises objects of any type to and from XML strings, files and PlayerPrefs string entries.
 * The readers go through CreateSafeSettings. The prefs helpers store the XML string produced by
 * Write under the given key.
 */
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;

public static class XmlSupport
{
    public static string Write<T>(T data)
    {
        var x = new XmlSerializer(typeof(T));
        using (var sw = new StringWriter())
        {
            x.Serialize(sw, data);
            // Returns the whole XML text, declaration included, as written by the StringWriter.
            return sw.ToString();
        }
    }

    public static void WriteFile<T>(string filename, T data)
    {
        var x = new XmlSerializer(typeof(T));
        using (var fs = File.Create(filename))
        {
            x.Serialize(fs, data);
            fs.Flush();
            fs.Close();
        }
    }

    public static T Read<T>(string data)
    {
        XmlSerializer x = new XmlSerializer(typeof(T));
        using (var sw = new StringReader(data))
        using (var reader = XmlReader.Create(sw, CreateSafeSettings()))
        {
            return (T)x.Deserialize(reader);
        }
    }

    public static T ReadFile<T>(string filename)
    {
        XmlSerializer x = new XmlSerializer(typeof(T));
        using (var sw = File.OpenText(filename))
        using (var reader = XmlReader.Create(sw, CreateSafeSettings()))
        {
            return (T)x.Deserialize(reader);
        }
    }

    /// <summary>
    /// With DTDs prohibited, reading input that contains a DTD throws an XmlException, and with no
    /// resolver no external resource is loaded.
    /// </summary>
    private static XmlReaderSettings CreateSafeSettings()
    {
        var settings = new XmlReaderSettings();
        settings.DtdProcessing = DtdProcessing.Prohibit;
        settings.XmlResolver = null;
        return settings;
    }

    public static void WritePrefs<T>(string name,T data)
    {
        var graph = Write<T>(data);
        var Name = string.Format(name);
        // The old value is deleted before the new XML string is stored under the same key.
        PlayerPrefs.DeleteKey(Name);
        PlayerPrefs.SetString(Name, graph);
    }

    public static T ReadPrefs<T>(string Name)
    {
		// A missing key gives default(T), which is null for class types. A present key is parsed,
		// and bad XML throws.
		return PlayerPrefs.HasKey(Name) ? Read<T>(PlayerPrefs.GetString(Name)) : default(T);
    }

	public static void RemovePrefs(string Name)
	{
		if( PlayerPrefs.HasKey(Name))
		{
			PlayerPrefs.DeleteKey(Name);
		}
	}
}
