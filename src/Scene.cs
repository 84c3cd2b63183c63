/*
 * Wraps a named scene for additive async loading, with optional preloading that holds activation
 * until Load is called. Load is meant to be polled: it returns true once the scene is loaded and
 * false while the operation is still running. Unload first notifies the ISceneUnloadListener
 * components in the scene, then starts the async unload.
 */
using UnityEngine;
using UnityEngine.SceneManagement;


public class Scene {
    
    private string _name;
	private AsyncOperation _operation;
	
	public Scene(string n) {
		_name = n;
		_operation = null;
    }
    
    public string name { get { return _name; } }
    public UnityEngine.SceneManagement.Scene unityScene { get { var s = SceneManager.GetSceneByName(_name); return s; } }
    public bool isLoaded { get { var s = SceneManager.GetSceneByName(_name); return s.IsValid() && s.isLoaded ; } }
	public bool isLoading { get { return _operation != null; } }

	public bool Load() {
		if (_operation != null)
		{
			_operation.allowSceneActivation = true;
			// Clearing _operation once it is done makes isLoading false, and later calls go on to
			// the isLoaded check.
			if (_operation.isDone) {
				_operation = null;
				return true;
			}
			return false;
		}
		if (isLoaded) {
			return true;
		}
		
		_operation = SceneManager.LoadSceneAsync (_name, LoadSceneMode.Additive);
		return false;
    }
	
	public void Preload() {
		if (_operation == null && !isLoaded) {
			_operation = SceneManager.LoadSceneAsync (_name, LoadSceneMode.Additive);
			_operation.allowSceneActivation = false;
		}
	}
	
	
    public void Unload() {
		if (isLoaded) {
			var listeners = new Listener.Enumerator<ISceneUnloadListener>(unityScene, false, null, null);
			while (listeners.MoveNext()) {
				listeners.Current.OnSceneUnload();
			}
			SceneManager.UnloadSceneAsync(_name);
        }
    }
    
    public void MakeActive() {
		SceneManager.SetActiveScene (unityScene);
    }
 
}
