/*
 * Fills the attached TextMeshPro text with the translation for its tag, found by the tag's FNV
 * hash, and applies the current translation font. It translates on setup and each time the key is
 * set. A missing entry shows the tag between "!!!" markers.
 */
using UnityEngine;
using TMPro;


[RequireComponent(typeof(TextMeshProUGUI))]
public class TextTranslator : PeldariaBehaviour, ITranslatable, IListener
{
	[SerializeField]
	private string tag;
	private ulong hash;

	public string key {
		get {
			return tag;
		}
		set {
			tag = value;
			hash = FNV.Hash (tag);
			Translate ();
		}
	}

	protected override void Awake() {
		base.Awake ();
		if (!string.IsNullOrEmpty (tag)) {
			hash = FNV.Hash (tag);
		}
		
	}
	
	protected override void OnSetup() {
		base.OnSetup ();
		Translate ();
	}
	
	public void Translate() {
		// Until a translation has loaded any strings, the text and font are left untouched.
		if (!Translator.translated) {
			return;
		}
		
		TextMeshProUGUI tmp = GetComponent<TextMeshProUGUI> ();
		tmp.font = Translator.font;

		if (!string.IsNullOrEmpty (tag)) {
			string translated = Translator.GetTranslation (hash);
			if (translated != null) {
				tmp.text = translated;
			} else {
				tmp.text = "!!!" + tag + "!!!";
			}
		}
	}
}
