using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

[AutoInitialized]
public static class Translator
{
	private static Dictionary<ulong, string> strings;
	private static TMP_FontAsset _font;
	
	static Translator() {
		strings = new Dictionary<ulong, string>();
	}

	public static bool translated {
		get { return strings.Count != 0; }
	}
	
	public static TMP_FontAsset font {
		get { return _font; }
	}
	
	/// <summary>
	/// Keeps the strings of the loaded translation in a dictionary keyed by the FNV hash of each
	/// tag, along with its font. GetAvailableTranslations parses the index resource, one entry per
	/// line, as path, code, font and name separated by whitespace. LoadTranslation parses a
	/// language file in which a line starting with '#' opens a tag, and the lines after it, joined
	/// with newlines, form its text. Blank lines and lines starting with "//" or "--" are skipped.
	/// </summary>
	public static List<Translation> GetAvailableTranslations() {
		List<Translation> translations = new List<Translation> (10);
		var index = Resources.Load<TextAsset> ("Translations/Index");
		
		var lines = index.text.Split (new string[]{ "\r\n", "\n" }, StringSplitOptions.None);
		foreach (var line in lines) {
			if (string.IsNullOrEmpty (line)) {
				continue;
			}
			// Splitting into at most 4 parts keeps spaces inside the name: "p c f English (UK)"
			// gives the name "English (UK)".
			var split = line.Split ((char[])null, 4, StringSplitOptions.RemoveEmptyEntries);
			if (split.Length < 4) {
				Debug.LogError ("Bad line in index file : " + line);
				continue;
			}
			var tl = new Translation {
				path = split [0],
				code = split [1],
				font = split [2],
				name = split [3]
			};
			translations.Add (tl);
		}
		return translations;
	}
	
	public static bool LoadTranslation(Translation translation) {
		// The old strings are dropped first, so a missing file leaves translated false.
		strings.Clear ();
		var language = Resources.Load<TextAsset> ("Translations/" + translation.path);
		if (language == null) {
			Debug.LogError ("Failed to load translation file " + translation.path);
			return false;
		}
		var lines = language.text.Split (new string[]{ "\r\n", "\n" }, StringSplitOptions.None);
		ulong currentTag = 0;
		string strBuilder = string.Empty;
		
		foreach (var line in lines) {
			if (string.IsNullOrEmpty (line) || line.StartsWith ("//",StringComparison.Ordinal) || line.StartsWith("--",StringComparison.Ordinal)) {
				// Empty or comment
				continue;
			}
			
			if (line.StartsWith ("#", StringComparison.Ordinal)) {
				// New tag !
				if (currentTag != 0) {
					// A tag's text is stored only when the next tag or the end of the file is
					// reached.
					strings[currentTag] = strBuilder;
					currentTag = 0;
					strBuilder = string.Empty;
				}
				
				string tag = line.Substring (1).Trim ();
				currentTag = FNV.Hash (tag);
				continue;
			}
			
			// Because blank lines are skipped, text lines are joined with single newlines, and a
			// tag with no lines stores an empty string.
			if (!string.IsNullOrEmpty (strBuilder)) {
				strBuilder += "\n";
			}
			strBuilder += line;
		}
		
		if (currentTag != 0) {
			strings[currentTag] = strBuilder;
		}
		
		// The font is loaded after the strings, so a missing font returns false with the new
		// strings already in place.
		_font = Resources.Load<TMP_FontAsset> ("Fonts/" + translation.font);
		if (_font == null) {
			Debug.LogError ("Failed to load font file " + translation.font);
			return false;
		}
		
		return true;
	}
	
	public static string GetTranslation(ulong tag) {
		string found;
		if (strings.TryGetValue(tag, out found)) {
			return found;
		}
		return null;
	}
	
	public static string GetTranslation(ulong tag, string fallback) {
		string found;
		if (strings.TryGetValue(tag, out found)) {
			return found;
		}
		return fallback;
	}

}
