/*
 * Writes any object to an XML file, and reads a T back from one, using XmlSerializer.
 */
using UnityEngine;
using System.IO;
using System.Xml.Serialization;


public class Serializer<T> {
	

	public static void Serialize(object o, string path)
	{
		Debug.Log("Serializing "+o.ToString()+" as "+path);
		// The serializer uses the runtime type of o, not T, and FileMode.Create overwrites any
		// existing file.
		XmlSerializer xmlSerializer = new XmlSerializer(o.GetType());
		FileStream fileStream = File.Open(path ,FileMode.Create);
		
		xmlSerializer.Serialize(fileStream, o); 
		fileStream.Flush();
		fileStream.Close();
	}
	
	public static T Deserialize(string path)
	{
		Debug.Log("Trying to deserialize object type of "+typeof(T)+" from "+path);
		
		if(!File.Exists(path))
		{
			// A missing file yields default(T), which is null for reference types.
			return default(T);
		}

		Debug.Log("File exists. deserializing");
		
		XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
		
		using (FileStream fileStream = File.Open(path, FileMode.Open))
		{
			return (T)xmlSerializer.Deserialize(fileStream);
		}
	}
}
