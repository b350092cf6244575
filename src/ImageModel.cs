/*
 * Keeps downloaded images as sprites in a memory cache keyed by name, behind a single instance
 * created on first use. Callers pass a MonoBehaviour to host the coroutines. Names missing from
 * memory are loaded from a disk copy under persistentDataPath if one exists, and downloaded
 * otherwise; topic images are also written to disk. getImage reads only the memory cache, so it
 * returns null until a load finishes.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

public class ImageModel {
    private static ImageModel instance;
	public static ImageModel Instance { 
		get { 
			if ( instance == null){
				instance = new ImageModel();
			}
			return instance;
		}
	}

	private Dictionary<string, Sprite> imageCache = new Dictionary<string, Sprite> ();

	public Sprite getImage (string name)
    {
		if (name == String.Empty || name == "") {
			return null;
		}

		if (imageCache.ContainsKey (name)) {
			return imageCache [name];
		} else {
			return null;
		}
	}

	public void cacheTopicImages(MonoBehaviour obj, List<string> names) {
		foreach (var item in names) {
			if(checkCachedImage(obj, item) == false) {
				obj.StartCoroutine(EasyRequest.GetImage(item, (req, imgName) => {
					cacheImage(req, imgName);
				}));
			}
		}
	}

	public void cacheQuestionImages(MonoBehaviour obj, List<string> names) {
		foreach (var item in names) {
			if(checkCachedImage(obj, item) == false) {
				obj.StartCoroutine(EasyRequest.GetImage(item, (req, imgName) => {
					// Question images stay in memory only; nothing is written to disk.
					cacheImage(req, imgName, false);
				}));
			}
		}
	}

	private void cacheImage(WWW req, string name, bool saveToFile = true) {
		if (req.texture == null) {
			return;
		}

		Sprite s = Sprite.Create (req.texture, new Rect(0f, 0f, req.texture.width, req.texture.height), new Vector2(0.5f, 0.5f));
		imageCache [name] = s;

		if (saveToFile == true) {
			// Slashes become underscores so the name forms a flat file name, e.g. "topics/a.png"
			// becomes "topics_a.png".
			String docName = name.Replace ("/", "_");
			String fileName = Application.persistentDataPath + "/" + docName;

			// An existing file is kept, not overwritten.
			if (!File.Exists(fileName))
			{
				File.WriteAllBytes(fileName, req.bytes);
			}
		}
	}

	private bool checkCachedImage(MonoBehaviour obj, string name) {
		if (name == null || name == String.Empty || name == "") {
			return false;
		}
			
		if (imageCache.ContainsKey (name)) {
			return true;
		} else {
			String docName = name.Replace ("/", "_");
			String fileName = Application.persistentDataPath + "/" + docName;
			// A disk copy already counts as cached, even though the sprite arrives only once the
			// file load finishes.
			if (File.Exists (fileName)) {
				obj.StartCoroutine(loadImageFromFile(fileName, name));
				return true;
			}
		}

		return false;
	}

	private IEnumerator loadImageFromFile(string filename, string cacheName) {

		WWW req = new WWW("file:///" + filename);

		yield return req;
		
		if(req.texture) {
			Texture2D txt = new Texture2D(2,2);
			req.LoadImageIntoTexture(txt);
			Sprite s = Sprite.Create (req.texture, new Rect(0f, 0f, req.texture.width, req.texture.height), new Vector2(0.5f, 0.5f));
			imageCache [cacheName] = s;
		} else {
			Debug.LogFormat("Error: failed to load an image from fname[{0}] and cacheName[{1}]", filename, cacheName);
		}
		req.Dispose();
	}
}
