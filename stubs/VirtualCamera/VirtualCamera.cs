// Stand-in for the tw.com.championtek VirtualCamera recorder (records a camera to an animated GIF).
// Nothing is rendered here: BeginShot starts counting frames, EndShot writes a one-pixel GIF in the
// camera's background colour under Application.persistentDataPath/Recordings and raises OnSaved.
using System;
using System.IO;
using System.Threading;
using UnityEngine;

namespace tw.com.championtek
{
	public class VirtualCamera : MonoBehaviour
	{
		/// <summary>Raised when a recording file is written: (thread id, file path).</summary>
		public static event Action<int, string> OnSaved;

		private string _fileName = "recording";
		private bool _recording;
		private int _frames;

		public void SetFileName(string fileName)
		{
			_fileName = fileName;
		}

		public void BeginShot()
		{
			_recording = true;
			_frames = 0;
		}

		public void EndShot()
		{
			if (!_recording)
			{
				Debug.LogWarning("[VirtualCamera] EndShot without BeginShot");
				return;
			}
			_recording = false;

			string folder = Path.Combine(Application.persistentDataPath, "Recordings");
			string path = Path.Combine(folder, _fileName + ".gif");
			Directory.CreateDirectory(folder);
			File.WriteAllBytes(path, OnePixelGif());
			StandInLog.Record("VirtualCamera", "saved " + _frames + " frames to " + path);

			if (OnSaved != null) OnSaved(Thread.CurrentThread.ManagedThreadId, path);
		}

		public void CancelRecording()
		{
			if (_recording)
			{
				StandInLog.Record("VirtualCamera", "recording cancelled after " + _frames + " frames");
			}
			_recording = false;
		}

		private void Update()
		{
			if (_recording)
			{
				_frames++;
			}
		}

		private byte[] OnePixelGif()
		{
			Camera source = GetComponent<Camera>();
			Color32 c = source != null ? (Color32)source.backgroundColor : new Color32(255, 255, 255, 255);
			return new byte[]
			{
				(byte)'G', (byte)'I', (byte)'F', (byte)'8', (byte)'9', (byte)'a',
				1, 0, 1, 0, 0x80, 0, 0,                  // 1x1 screen, two-colour global table
				c.r, c.g, c.b, 0, 0, 0,                  // the table
				0x2C, 0, 0, 0, 0, 1, 0, 1, 0, 0,         // one 1x1 image
				2, 2, 0x44, 1, 0,                        // its pixel, colour 0
				0x3B                                     // end
			};
		}
	}
}
