using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Daltalix.Common
{
	public class Serialize
	{
		public static void Save(Object o, String filename)
		{
			FileStream fs = new FileStream(filename, FileMode.Create);

			
			//Construct a BinaryFormatter and use it to serialize the data to the stream.
			BinaryFormatter bf = new BinaryFormatter();
			bf.Serialize(fs, o); 

			fs.Close();
		}

		public static object Load(String filename)
		{
			FileStream fs = File.Open(filename, FileMode.Open);

			//Construct a BinaryFormatter and use it to deserialize the data from the stream.
			BinaryFormatter bf = new BinaryFormatter();
			bf.Binder = new dotNETUtils.KnownTypesBinder();
			object loadedData = bf.Deserialize(fs); 

			fs.Close();

			return loadedData;
		}

	}
}
