/*
 * Uploads image files with Unity's WWW and waits on requests in coroutines. UploadFile builds the
 * form from an ImageFile. YieldWWW waits on any WWW, logs how long it took and records its error,
 * and WWWToString serializes the outcome for the log.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using CyteTec.Time;

public class Web
{

    /// <summary>
    /// Holds the last failure: either a JSON error from the path-based UploadFile or the WWW error
    /// recorded by YieldWWW.
    /// </summary>
    public string error
    {
        get;
        private set;
    }

    /// <summary>
    /// Uploads the file.
    /// </summary>
    /// <returns>The file.</returns>
    /// <param name="file">File.</param>
    public WWW UploadFile(string file)
    {
        ImageFile imageFile = null;
        try
        {
            // Any failure loading the file (missing, unknown extension, read error) becomes a JSON
            // error with code -100 stored in error, and null is returned instead of a request.
            imageFile = ImageFile.InstanceNew(file);
        }
        catch (Exception e)
        {
            // Generate error response
            Dictionary<string, object> dict;
            dict    = new Dictionary<string, object>()
            {
                { "result", false },
                {
                    "message", new Dictionary<string, object>()
                    {
                        {"code", -100 },
                        {"type", "WebUploadError" },
                        {"message", e.Message }
                    }
                }
            };
            this.error = MiniJSON.JsonEncode(dict);
        }

        return (imageFile != null) ? this.UploadFile(imageFile) : null;
    }

    public WWW UploadFile(ImageFile imageFile)
    {
        WWWForm form    = new WWWForm();
        // The image is posted as the "file" form field with its own name and MIME type.
        form.AddBinaryData("file", imageFile.Bytes, imageFile.Name, imageFile.Type);

        return new WWW("https://www.gameserver.example/recovery/upload_file.php", form);
    }
        

    public IEnumerator YieldWWW(WWW www, Action<bool, WWW> whenDone = null)
    {
        long start = TimeUtil.CurrentTimeMillis();
        Logging.LogVerbose("YieldWWW: Downloading... {0}", www.url);
        yield return www;

        long end = TimeUtil.CurrentTimeMillis();
        Logging.LogDebug("YieldWWW({1:0.000} secs): {0}", WWWToString(www), ((end-start) / 1000f));

        // Success means the WWW reported no error; whenDone is optional.
        error    = www.error;
        if (whenDone != null)
        {
            whenDone(string.IsNullOrEmpty(error), www);
        }
    }

    public static string WWWToString(WWW www)
    {
        bool ok = String.IsNullOrEmpty(www.error);
        IDictionary o       = new Dictionary<object, object>();
        o["ok"]             = ok;
        o["url"]            = www.url;
        // Text is included only on success, and the error only on failure.
        o["text"]           = ok ? www.text : string.Empty;
        o["error"]          = !ok ? www.error : string.Empty;
                
                    
        return ObjectSerializer.Serialize(o);
    }
}
