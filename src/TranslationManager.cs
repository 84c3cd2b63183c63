/*
 * Chooses and loads the active translation. On Awake it reads the index and tries the language
 * saved under the "Lang" preference, which defaults to the system language name, then falls back
 * to English. Setting usedTranslation loads another entry by index and tells every ITranslatable
 * to refresh. The chosen path is saved back on quit.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

public class TranslationManager : MonoBehaviour
{
	private static TranslationManager _instance;
	
	
	public TranslationManager() {
		_instance = this;	
	}
	
	public static TranslationManager instance {
		get { return _instance; }
	}
	
	private List<Translation> _availableTranslations;
	
	private void Awake() {
		_availableTranslations = Translator.GetAvailableTranslations ();
		
		string preferedLanguage = Application.systemLanguage.ToString();
		string lang = PlayerPrefs.GetString ("Lang", preferedLanguage);
		if (LoadTranslation (lang)) {
			return;
		}
		LoadTranslation ("English");
	}
	
	private bool LoadTranslation(string path) {
		int i = 0;
		foreach (Translation tl in _availableTranslations) {
			if (tl.path == path) {
				// The index is recorded even if loading then fails, so usedTranslation points at
				// the attempted entry.
				_usedTranslation = i;
				if (Translator.LoadTranslation(tl)) {
					return true;
				}
				return false;
			}
			i++;
		}
		Debug.LogError ("Translation '" + path + "' not found");
		return false;
	}
	
	
	public ReadOnlyCollection<Translation> availableTranslations {
		get {
			return _availableTranslations.AsReadOnly();
		}
	}
	
	private int _usedTranslation;
	
	public int usedTranslation {
		get {
			return _usedTranslation;
		}
		set {
			// Setting the current index again does nothing, so no reload or refresh happens.
			if (value == _usedTranslation) {
				return;
			}
			_usedTranslation = value;
			Translator.LoadTranslation(availableTranslations[_usedTranslation]);
			
			var listeners = new Listener.Enumerator<ITranslatable>(false, null, null);
			while (listeners.MoveNext()) {
				listeners.Current.Translate();
			}
		}
	}
	
	private void OnApplicationQuit() {
		PlayerPrefs.SetString ("Lang", _availableTranslations [_usedTranslation].path);
	}
	
}
