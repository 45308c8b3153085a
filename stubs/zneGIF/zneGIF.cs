// Replacement for the zneGIF library (outside code, not served by any registry): an animated GIF clip whose
// frames and delays StbImageSharp decodes into Texture2Ds. Only the members DallaBexGifTexture calls. A clip
// loads from a file, from a stream, or from a URL through WWW (status CREATING_STREAM_BY_WWW until the
// download ends; Update then decodes it). Every frame is decoded at once when the bytes are at hand, with
// either LOAD_METHOD. A frame delay of 0 plays as 100 ms, as browsers do.
using System;
using System.Collections.Generic;
using System.IO;
using StbImageSharp;
using UnityEngine;

namespace zneGIF
{
    public enum LOAD_METHOD { ONE_FRAME_AT_FIRST, NO_FRAME_AT_FIRST }

    /// <summary>One decoded frame: its texture, its place in the clip and how long it shows (seconds).</summary>
    public class Frame
    {
        public Texture2D _texture;
        public int _index;
        public bool _is_last_frame;
        public float _delay;
    }

    public class Clip
    {
        // ERROR is below the loading states so that "status >= CREATED_TEXTURES" means loaded.
        public enum STATUS { ERROR = -1, NONE = 0, CREATING_STREAM_BY_WWW, CREATING_TEXTURES, CREATED_TEXTURES }

        public WWW _www;
        protected STATUS _status = STATUS.NONE;
        protected string _error;
        protected readonly List<Frame> _frames = new List<Frame>();
        protected string _name;
        protected FilterMode _filterMode;
        protected TextureWrapMode _wrapMode;

        public STATUS GetStatus() { return _status; }
        public bool HasError() { return _status == STATUS.ERROR; }
        public string GetError() { return _error; }
        public int GetFrameCount() { return _frames.Count; }

        public bool IsLoading()
        {
            return _status == STATUS.CREATING_STREAM_BY_WWW || _status == STATUS.CREATING_TEXTURES;
        }

        /// <summary>Called every frame by the owner: decodes the download once WWW is done.</summary>
        public virtual void Update()
        {
            if (_status != STATUS.CREATING_STREAM_BY_WWW || _www == null || !_www.isDone)
                return;
            WWW www = _www;
            if (!string.IsNullOrEmpty(www.error))
                Fail(www.url + ": " + www.error);
            else
                Decode(www.bytes);
            www.Dispose();
        }

        protected void Fail(string error)
        {
            _error = error;
            _status = STATUS.ERROR;
            _frames.Clear();
        }

        protected void Decode(byte[] bytes)
        {
            _status = STATUS.CREATING_TEXTURES;
            _frames.Clear();
            if (bytes == null || bytes.Length == 0)
            {
                Fail(_name + ": no data");
                return;
            }
            try
            {
                using (MemoryStream stream = new MemoryStream(bytes))
                {
                    // StbImageSharp reuses one buffer for every frame: SetImage copies it into the texture.
                    foreach (AnimatedFrameResult result in ImageResult.AnimatedGifFramesFromStream(stream, ColorComponents.RedGreenBlueAlpha))
                    {
                        Texture2D texture = new Texture2D(result.Width, result.Height);
                        texture.SetImage(result.Width, result.Height, result.Data);
                        texture.name = _name + "#" + _frames.Count;
                        texture.filterMode = _filterMode;
                        texture.wrapMode = _wrapMode;
                        _frames.Add(new Frame
                        {
                            _texture = texture,
                            _index = _frames.Count,
                            _delay = (result.DelayInMs > 0 ? result.DelayInMs : 100) / 1000f,
                        });
                    }
                }
            }
            catch (Exception e)
            {
                Fail(_name + ": not a GIF (" + e.Message + ")");
                return;
            }
            if (_frames.Count == 0)
            {
                Fail(_name + ": no frames");
                return;
            }
            _frames[_frames.Count - 1]._is_last_frame = true;
            _status = STATUS.CREATED_TEXTURES;
        }
    }

    public class AnimClip : Clip
    {
        private AnimClip(string name, FilterMode filter, TextureWrapMode wrap)
        {
            _name = name;
            _filterMode = filter;
            _wrapMode = wrap;
        }

        /// <summary>A clip from a URL (anything with "://", downloaded through WWW) or from a file path.</summary>
        public static AnimClip Create(string filename, LOAD_METHOD method, FilterMode filter, TextureWrapMode wrap)
        {
            AnimClip clip = new AnimClip(filename, filter, wrap);
            if (string.IsNullOrEmpty(filename))
                clip.Fail("no file name");
            else if (filename.Contains("://"))
            {
                clip._www = new WWW(filename);
                clip._status = STATUS.CREATING_STREAM_BY_WWW;
            }
            else if (!File.Exists(filename))
                clip.Fail(filename + ": file not found");
            else
                clip.Decode(File.ReadAllBytes(filename));
            return clip;
        }

        public static AnimClip Create(Stream stream, LOAD_METHOD method, FilterMode filter, TextureWrapMode wrap)
        {
            AnimClip clip = new AnimClip("stream", filter, wrap);
            try
            {
                MemoryStream copy = new MemoryStream();
                stream.CopyTo(copy);
                clip.Decode(copy.ToArray());
            }
            catch (Exception e)
            {
                clip.Fail("stream: " + e.Message);
            }
            return clip;
        }

        /// <summary>The first frame when none is shown; the one after <paramref name="current"/> (the first
        /// after the last) once its delay has passed; otherwise null.</summary>
        public Frame GetNextFrame(Frame current, float time)
        {
            if (_frames.Count == 0) return null;
            if (current == null) return _frames[0];
            if (time < current._delay) return null;
            return _frames[(current._index + 1) % _frames.Count];
        }

        /// <summary>The last frame when none is shown; the one before <paramref name="current"/> (the last
        /// before the first) once its delay has passed; otherwise null.</summary>
        public Frame GetPreviousFrame(Frame current, float time)
        {
            if (_frames.Count == 0) return null;
            if (current == null) return _frames[_frames.Count - 1];
            if (time < current._delay) return null;
            return _frames[(current._index + _frames.Count - 1) % _frames.Count];
        }
    }
}
