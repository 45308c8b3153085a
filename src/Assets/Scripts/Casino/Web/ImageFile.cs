/*
 * Holds an image's bytes, file name and MIME type for an upload form, built either from a path on
 * disk or from bytes already in memory. Both factories accept only the extensions listed in
 * ALLOWED_EXTENSIONS and throw IOException otherwise.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class ImageFile
{
    /// <summary>
    /// Maps lower-case extensions, dot included, to MIME types. Callers lower-case before the
    /// lookup, so ".PNG" matches ".png".
    /// </summary>
    public static Dictionary<string, string> ALLOWED_EXTENSIONS = new Dictionary<string, string>()
    {
        { ".gif", "image/gif"},
        { ".jpg", "image/jpeg"},
        { ".jpeg", "image/jpeg"},
        { ".pjpeg", "image/pjpeg"},
        { ".tiff", "image/tiff"},
        { ".png", "image/png"}
    };

    public string Name
    {
        get;
        private set;
    }
    
    public byte[] Bytes
    {
        get;
        private set;
    }

    /// <summary>
    /// MIME type for the request
    /// </summary>
    public string Type
    {
        get;
        private set;
    }

    private ImageFile(string name, string type, byte[] bytes)
    {
        this.Name   = name;
        this.Type   = type;
        this.Bytes  = bytes;
    }

    public static ImageFile InstanceNew(string file)
    {
        if (!File.Exists(file))
        {
            throw new IOException("File not found: " + file);
        }

        string extension = Path.GetExtension(file).ToLower();
        if (!ALLOWED_EXTENSIONS.ContainsKey(extension))
        {
            throw new IOException("Extension not recognised: " + extension);

        }
        string type = ImageFile.ALLOWED_EXTENSIONS[extension];

        string name = Path.GetFileName(file);

        // The whole file is read into one array sized by the stream length.
        Stream stream = File.Open(file, FileMode.Open, FileAccess.Read);
        byte[] bytes = new byte[stream.Length];
        stream.Read(bytes, 0, (int)stream.Length);
        stream.Close();

        return new ImageFile(name, type, bytes);
    }

    /// <summary>
    /// Uses the bytes as given; file supplies only the extension and the name, and it is not
    /// checked on disk.
    /// </summary>
    public static ImageFile InstanceNew(byte[] bytes, string file)
    {
        string extension = Path.GetExtension(file).ToLower();
        if (!ALLOWED_EXTENSIONS.ContainsKey(extension))
        {
            throw new IOException("Extension not recognised: " + extension);

        }
        string type = ImageFile.ALLOWED_EXTENSIONS[extension];

        string name = Path.GetFileName(file);

        return new ImageFile(name, type, bytes);
    }
}
