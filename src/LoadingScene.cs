/*
 * Waits 0.1 seconds after the scene starts, then loads the scene named PlayScene.
 */
using UnityEngine;

public class LoadingScene : MonoBehaviour
{
    // Use this for initialization
    void Start ()
    {
        Invoke("LoadPlayScene", 0.1f); 
    }
    
    private void LoadPlayScene()
    {
        Application.LoadLevel("PlayScene");
    }
}
