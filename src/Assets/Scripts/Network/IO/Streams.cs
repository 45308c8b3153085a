using System.IO;

// Utility class which reproduces functions similar to Java's Streams class
namespace CyteTec.IO
{
    public class Streams
    {
        // Copies one stream to another
        public static void Copy(Stream source, Stream destination)
        {
            int bufferSize = 1024;
            byte[] buffer = new byte[bufferSize];
            int readChars = 0,
                totalReadChars = 0;

        do
        {
            readChars = source.Read(buffer, 0, buffer.Length);

            if (readChars > 0)
            {
	            destination.Write(buffer, 0, readChars);
            }

            totalReadChars += readChars;
        } while (readChars > 0);
        }

        // Copies a string to a stream
        public static Stream StringToStream(string source)
        {
            MemoryStream stream = new MemoryStream();
            StreamWriter writer = new StreamWriter(stream);
            writer.Write(source);
            writer.Flush();
            stream.Position = 0;
            return stream;
        }

        // Copies a stream into a string 
        public static string StreamToString(Stream source)
        {
            StreamReader reader = new StreamReader(source);
            string result = reader.ReadToEnd(); 
            reader.Close();
            return result;
        }
    }
}
