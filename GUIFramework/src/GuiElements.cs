using UnityEngine;

public class GuiElements : MonoBehaviour 
{
    // Start is called before the first frame update

    private void Start()
    {
        // ZInput is initialised here, so any control that polls it before this Start runs sees it
        // uninitialised.
        ZInput.Initialize();
    }
}
