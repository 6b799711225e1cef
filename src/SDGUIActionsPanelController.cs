/*
 * Runs the AR panel's action buttons and material swatches. Init collects every button under
 * AR/ActionButtons into ActionButton records, all hidden at first. SetButtonVisibility then shows
 * or hides one button, and RefreshButtonGroups stacks the visible buttons in each group and hides
 * empty groups. Swatches are created one at a time into per-mesh lists keyed by mesh index and
 * laid out in a horizontal row. Each swatch is found later by its name "mesh_textureSwatch" to
 * show load progress, remove its loader, or mark it selected. The animating flag makes a
 * visibility change wait for a running slide-in animation.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SDGUIActionsPanelController : SDGUIPanelController
{
    private List<ActionButton> actionButtons = new List<ActionButton>();
    private GameObject colorSwatchList;
    private GameObject colorSwatchInfo;
    private GameObject goToHelpButton;
    public GameObject objectSwatchListPrefab;
    public GameObject colorSwatchPrefab;
    public bool colorSwatchesVisible = false;
    private List<GameObject> buttonGroups = new List<GameObject>();
    private Dictionary<int, GameObject> objectSwatchLists = new Dictionary<int, GameObject>();
    private Dictionary<int, List<GameObject>> colorSwatches = new Dictionary<int, List<GameObject>>();
    private bool animating = false;
    private bool destroying = false;
    public AnimationCurve swatchAnimCurve;
    private float swatchAnimSpeed = 200;
    private Vector3 buttonGroupOriginalPos;
    private int oneButtonHeight;

    /// <summary>
    /// Init must run before the other public methods, because it builds the button records and
    /// finds colorSwatchList. The GoToHelp object is kept, hidden, for one specific application
    /// name and destroyed for all others.
    /// </summary>
    public override void Init()
    {
        base.Init();

        if (transform.Find("AR/ColorSwatchList") != null)
        {
            colorSwatchList = transform.Find("AR/ColorSwatchList/SwatchDragPanel").gameObject;
            colorSwatchList.GetComponent<UIPanel>().clipRange = new Vector4(0, 0, Screen.width, Screen.height);
            colorSwatchInfo = transform.Find("AR/ColorSwatchList/Info").gameObject;
            colorSwatchInfo.SetActive(false);
        }
        else
        {
            Debug.LogWarning("Could not find the colorswatchlist!");
        }

        if (transform.Find("AR/GoToHelp") != null)
        {
			if (AppController.Instance.applicationName == "Jalrovex")
			{
				goToHelpButton = transform.Find("AR/GoToHelp").gameObject;
				goToHelpButton.SetActive(false);
			}
			else
			{
				Destroy(transform.Find("AR/GoToHelp").gameObject);
			}
        }

        CreateActionButtons();
        RefreshButtonGroups();
    }

    private void CreateActionButtons()
    {
        // Each child of AR/ActionButtons is a group, and the order of these groups is the order
        // RefreshButtonGroups lays them out in. Every child of a group becomes a button tagged
        // with that group's name.
        Transform[] groups = transform.Find("AR/ActionButtons").Children();

        foreach (Transform group in groups)
        {
            buttonGroups.Add(group.gameObject);

            foreach (Transform t in group.Children())
            {
                CreateActionButton(t.gameObject, group.name);
            }
        }
    }

    /// <summary>
    /// Buttons and their Info children start hidden. oneButtonHeight is taken from the first
    /// button's sprite and then used as the stacking step for every button.
    /// </summary>
    private void CreateActionButton(GameObject button, string buttonGroup)
    {
        ActionButton newButton = new ActionButton();
        newButton.action = button.GetComponent<SDGUIButton>().selectedAction;
        newButton.gameObjectInstance = button;

        if (button.transform.Find("Info") != null)
        { 
            newButton.infoInstance = button.transform.Find("Info").gameObject;
            newButton.infoInstance.SetActive(false);
        }

        if (newButton.action == ViewController.SDGUIAction.AddToCart && ViewController.Instance.buyNowIsProductURL)
        {
            button.GetComponent<UISprite>().spriteName = "open_website";
        }

        newButton.isVisible = false;
        newButton.gameObjectInstance.SetActive(false);
        newButton.buttonGroup = buttonGroup;
        actionButtons.Add(newButton);

        if (oneButtonHeight == 0)
        {
            oneButtonHeight = button.GetComponent<UISprite>().height;
        }
    }

    /// <summary>
    /// The coroutine waits out any running animation first. Showing also starts the slide-in
    /// animation, which then moves the lists while this method continues. Every object list is
    /// activated either way; hiding happens through the parent colorSwatchList.
    /// </summary>
    public IEnumerator SetColorSwatchVisibility(bool isVisible)
    {
        while (animating)
            yield return new WaitForEndOfFrame();

        if (isVisible)
        {
            StartCoroutine(AnimateSwatchesUp());
        }

        Debug.Log("Color swatches visible: " + isVisible);
        colorSwatchesVisible = isVisible;
        colorSwatchList.SetActive(isVisible);

        foreach (KeyValuePair<int, GameObject> kvp in objectSwatchLists)
        {
            kvp.Value.SetActive(true);
        }

        RefreshSwatchPositions();
    }

    /// <summary>
    /// Info is shown only for visible buttons. The AddToCart label text is rewritten on every call,
    /// and a missing Info or Label object is caught as a NullReferenceException and logged.
    /// </summary>
    public void ToggleInfo(bool isEnabled)
    {
        foreach (ActionButton ab in actionButtons)
        {
            if (ab.isVisible && ab.infoInstance != null)
            {
                ab.infoInstance.SetActive(isEnabled);
            }

            if (ab.action == ViewController.SDGUIAction.AddToCart)
            {
                if (ViewController.Instance.buyNowIsProductURL)
                {
                    try
                    {
                        ab.infoInstance.transform.Find("Label").GetComponent<UILabel>().text = "Go to the product website";
                    }
                    catch (System.NullReferenceException e)
                    {
                        Debug.Log("Could not find the ui label: " + e.Message);
                    }
                }
                else
                {
                    try
                    {
                        ab.infoInstance.transform.Find("Label").GetComponent<UILabel>().text = "Buy the product";
                    }
                    catch (System.NullReferenceException e)
                    {
                        Debug.Log("Could not find the ui label: " + e.Message);
                    }
                }
            }
        }

        if (goToHelpButton != null)
        {
            goToHelpButton.SetActive(isEnabled);
        }

        if (colorSwatchesVisible)
        {
            colorSwatchInfo.SetActive(isEnabled);
        }
    }

    /// <summary>
    /// Each list's y follows curve(t) * 200 - 100, clamped to 100. For example, a curve value of
    /// 0.5 gives y = 0. The loop ends only once the curve reaches 1, so swatchAnimCurve must reach
    /// 1 for animating to be cleared.
    /// </summary>
    private IEnumerator AnimateSwatchesUp()
    {
        animating = true;

        float targetHeight = 100;
        float currentY = -targetHeight;
        float animTime = 0;

        while (currentY < targetHeight)
        {
            foreach (KeyValuePair<int, GameObject> kvp in objectSwatchLists)
            {
                kvp.Value.transform.localPosition = new Vector3(kvp.Value.transform.localPosition.x, currentY,
                    kvp.Value.transform.localPosition.z);
            }

            animTime += Time.deltaTime;
            currentY = Mathf.Min(swatchAnimCurve.Evaluate(animTime)*(targetHeight*2) - targetHeight, targetHeight);

            yield return new WaitForEndOfFrame();
        }

        currentY = targetHeight;

        foreach (KeyValuePair<int, GameObject> kvp in objectSwatchLists)
        {
            kvp.Value.transform.localPosition = new Vector3(kvp.Value.transform.localPosition.x, currentY,
                kvp.Value.transform.localPosition.z);
        }

        animating = false;
    }

    /// <summary>
    /// Destroying each list object removes its swatches too, since the swatches are parented under
    /// it. The drag panel and its clip range are reset to x = 0 so the next set starts unscrolled.
    /// </summary>
    public void DestroySwatches()
    {
        foreach (KeyValuePair<int, GameObject> kvp in objectSwatchLists)
        {
            if (colorSwatches.ContainsKey(kvp.Key))
            {
                colorSwatches[kvp.Key].Clear();
                colorSwatches[kvp.Key].TrimExcess();
            }

			Destroy(kvp.Value);
        }

        colorSwatches.Clear();
        objectSwatchLists.Clear();

        Debug.Log("Swatches destroyed.");
        colorSwatchList.transform.localPosition = new Vector3(0, colorSwatchList.transform.localPosition.y, colorSwatchList.transform.localPosition.z);

        if (colorSwatchList.GetComponent<UIPanel>() != null)
        {
            Vector4 newClipRange = colorSwatchList.GetComponent<UIPanel>().clipRange;
            newClipRange.x = 0;
            colorSwatchList.GetComponent<UIPanel>().clipRange = newClipRange;
        }
    }

    /// <summary>
    /// This is only called when colorSwatches lacks meshIndex. The Add at the end would throw for a
    /// key that already exists.
    /// </summary>
    private void CreateNewObjectSwatchList(string label, int meshIndex)
    {
        GameObject newSwatchList = Instantiate(objectSwatchListPrefab) as GameObject;
        newSwatchList.name = "SwatchList_" + meshIndex;

        if (!objectSwatchLists.ContainsKey(meshIndex))
        {
            objectSwatchLists.Add(meshIndex, newSwatchList);
        }
        
        newSwatchList.transform.Find("ObjectSwatchLabel").GetComponent<UILabel>().text = label.ToUpper();
        newSwatchList.transform.parent = colorSwatchList.transform;
        newSwatchList.transform.localScale = Vector3.one;

        colorSwatches.Add(meshIndex, new List<GameObject>());
    }

    /// <summary>
    /// The name and actionParameter both encode the mesh and texture indices. For example, mesh 2
    /// and texture 5 give the name "2_5Swatch" and the parameter "2#5". The name is what the
    /// loader, progress and selection methods match on.
    /// </summary>
    public void CreateColorSwatch(AssetController.ColorSwatch newSwatch)
    {
        Debug.Log("Creating color swatch: " + newSwatch.meshIndex + " _ " + newSwatch.textureIndex);
        GameObject colorSwatch = Instantiate(colorSwatchPrefab) as GameObject;
        colorSwatch.name = newSwatch.meshIndex + "_" + newSwatch.textureIndex + "Swatch";

        if (!colorSwatches.ContainsKey(newSwatch.meshIndex))
        {
            CreateNewObjectSwatchList(newSwatch.categoryName, newSwatch.meshIndex);
        } 

        colorSwatch.transform.parent = objectSwatchLists[newSwatch.meshIndex].transform.Find("Swatches");
        colorSwatch.transform.localScale = Vector3.one;
        colorSwatch.transform.localPosition = Vector3.zero;
        colorSwatch.transform.Find("Selected/Label").GetComponent<UILabel>().text = newSwatch.textureName;

        SDGUIButton button = colorSwatch.transform.Find("Button").GetComponent<SDGUIButton>();
        button.actionParameter = newSwatch.meshIndex + "#" + newSwatch.textureIndex;
        button.selectedAction = ViewController.SDGUIAction.ChangeMaterial;

        UITexture buttonTexture = colorSwatch.transform.Find("Button").GetComponent<UITexture>();
        // The material is copied so that setting this swatch's texture does not change every other
        // swatch sharing the prefab material.
        buttonTexture.material = Instantiate(buttonTexture.material) as Material;
        buttonTexture.material.SetTexture("_MainTex", newSwatch.swatchTexture);

        colorSwatch.transform.Find("Selected").gameObject.SetActive(false);

        if (!colorSwatchesVisible)
        {
            objectSwatchLists[newSwatch.meshIndex].SetActive(false);
        }

        colorSwatches[newSwatch.meshIndex].Add(colorSwatch);
        RefreshSwatchPositions();
    }

    /// <summary>
    /// Only mesh indices 0 to 9 are placed. The first list found sits at x = 0 and becomes the
    /// anchor. Each later list is centred at width × (anchor count/2 + counts of the lists between
    /// them + own count/2). With counts 3, 2 and 4 and width 150, the lists sit at 0, 375 and 825,
    /// so their edges meet at 225 and 525.
    /// </summary>
    public void RefreshSwatchListPositions(float swatchWidth)
    {
        int prevList = -1;

        for (int i = 0; i < 10; i++)
        {
            if (objectSwatchLists.ContainsKey(i))
            {
                float newX = 0;
                float swatchCountBefore = 0;
                float swatchCount = 0;
                float swatchCountBeforeFirstList = 0;

                if (colorSwatches.ContainsKey(i))
                {
                    swatchCount = colorSwatches[i].Count;
                    Debug.Log("Swatch list" + i + " has " + swatchCount + " own swatches.");
                }

                for (int j = prevList; j < i; j++)
                {
                    if (colorSwatches.ContainsKey(j) && j != prevList)
                    {
                        swatchCountBefore += colorSwatches[j].Count;
                    }
                }

                Debug.Log("Swatch list" + i + " has " + swatchCountBefore + " mid swatches.");

                if (colorSwatches.ContainsKey(prevList))
                {
                    swatchCountBeforeFirstList = colorSwatches[prevList].Count;
                }

                Debug.Log("Swatch list" + i + " has " + swatchCountBeforeFirstList + " first swatches.");

                if (swatchCountBefore == 0 && swatchCountBeforeFirstList == 0)
                {
                    newX = 0;
                    prevList = i;
                }
                else
                { 
                    newX = (swatchWidth*((swatchCountBeforeFirstList/2) + swatchCountBefore + (swatchCount/2)));
                }

                objectSwatchLists[i].transform.localPosition = new Vector3(newX, objectSwatchLists[i].transform.localPosition.y, objectSwatchLists[i].transform.localPosition.z);
            }
        }
    }

    /// <summary>
    /// Nothing is laid out while the swatches are hidden. Within a list, swatch sw sits at sw*150 -
    /// (count-1)*75, centring the row on the list. A count of 3 gives -150, 0 and 150.
    /// </summary>
    public void RefreshSwatchPositions()
    {
        if (!colorSwatchesVisible)
            return;

        float swatchWidth = 150;

        RefreshSwatchListPositions(swatchWidth);
       
        foreach (KeyValuePair<int, GameObject> kvp in objectSwatchLists)
        {
            if (colorSwatches.ContainsKey(kvp.Key))
            {
                for (int j = kvp.Key, sw = 0; sw < colorSwatches[j].Count; sw++)
                {
                    float x = sw * swatchWidth - (colorSwatches[j].Count - 1) * swatchWidth / 2;

                    if (colorSwatches.ContainsKey(j))
                    {
                        colorSwatches[j][sw].transform.localPosition = new Vector3(x, 0, 0);

                    }
                    // The separator is placed half a swatch past the last swatch. It is hidden
                    // when the key equals the list count minus one, which is the last list when
                    // keys run from 0 upward.
                    if (sw == colorSwatches[j].Count - 1)
                    {
                        if (j == objectSwatchLists.Count - 1)
                        {
                            objectSwatchLists[j].transform.Find("Separator").GetComponent<UITexture>().alpha = 0;
                        }
                        else
                        {
                            objectSwatchLists[j].transform.Find("Separator").GetComponent<UITexture>().alpha = 1;
                            objectSwatchLists[j].transform.Find("Separator").transform.localPosition = new Vector3(x + swatchWidth / 2, 10, 0);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Removes the Loader child of the swatch that matches both indices.
    /// </summary>
    public void HideColorSwatchLoader(AssetController.ColorSwatch targetSwatch)
    {
        if (colorSwatches.ContainsKey(targetSwatch.meshIndex))
        {
            foreach (GameObject swatch in colorSwatches[targetSwatch.meshIndex])
            {
                if (swatch.name == targetSwatch.meshIndex + "_" + targetSwatch.textureIndex + "Swatch" && swatch.transform.Find("Loader") != null)
                {
                    Destroy(swatch.transform.Find("Loader").gameObject);
                }
            }
        }
    }

    /// <summary>
    /// Forwards the progress value to the SwatchLoader of the swatch that matches both indices.
    /// </summary>
    public void SetColorSwatchLoadProgress(AssetController.ColorSwatch targetSwatch, float progress)
    {
        if (colorSwatches.ContainsKey(targetSwatch.meshIndex))
        {
            foreach (GameObject swatch in colorSwatches[targetSwatch.meshIndex])
            {
                if (swatch.name == targetSwatch.meshIndex + "_" + targetSwatch.textureIndex + "Swatch" && swatch.transform.Find("Loader/Loader").GetComponent<SwatchLoader>() != null)
                {
                    swatch.transform.Find("Loader/Loader").GetComponent<SwatchLoader>().SetProgress(progress);
                }
            }
        }
    }

    /// <summary>
    /// Exactly the matching swatch in this mesh's list shows its Selected marker. Lists for other
    /// meshes are untouched.
    /// </summary>
    public void SetColorSwatchSelected(int meshIndex, int textureIndex)
    {
        Debug.Log("SetColorSwatchSelected: " + meshIndex);

        if (colorSwatches.ContainsKey(meshIndex))
        {
            foreach (GameObject swatch in colorSwatches[meshIndex])
            {
                if (swatch.name == meshIndex + "_" + textureIndex + "Swatch")
                {
                    swatch.transform.Find("Selected").gameObject.SetActive(true);
                }
                else
                {
                    swatch.transform.Find("Selected").gameObject.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Record for one button. isVisible mirrors the active state set through SetButtonVisibility,
    /// and buttonGroup holds the name of the parent group object.
    /// </summary>
    public class ActionButton
    {
        public ViewController.SDGUIAction action;
        public bool isVisible;
        public GameObject gameObjectInstance;
        public string buttonGroup;
        public GameObject infoInstance;
    }

    /// <summary>
    /// Flips the shared lights flag and updates the sprite on every ToggleLights button to match
    /// it.
    /// </summary>
    public void ToggleLights()
    {
        AppController.Instance.lightsOn = !AppController.Instance.lightsOn;

        string spriteText;
        if (AppController.Instance.lightsOn)
            spriteText = "lightsOn";
        else
            spriteText = "lightsOff";

        foreach (ActionButton ab in actionButtons)
        {
            if (ab.action == ViewController.SDGUIAction.ToggleLights)
            {
                ab.gameObjectInstance.GetComponent<UISprite>().spriteName = spriteText;
            }
        }
    }

    /// <summary>
    /// Only the first button with this action changes, because of the break. When hideBrowseButton
    /// is set, a request to show ToggleBrowse returns early, leaving the button hidden and skipping
    /// RefreshButtonGroups.
    /// </summary>
    public void SetButtonVisibility(ViewController.SDGUIAction action, bool isVisible)
    {
        foreach (ActionButton ab in actionButtons)
        {
            if (ab.action == action && ab.gameObjectInstance != null)
            {
                if (action == ViewController.SDGUIAction.ToggleLights)
                {
                    if (AppController.Instance.lightsOn)
                        ab.gameObjectInstance.GetComponent<UISprite>().spriteName = "lightsOn";
                    else
                        ab.gameObjectInstance.GetComponent<UISprite>().spriteName = "lightsOff";
                }

                if (action == ViewController.SDGUIAction.AddToCart)
                {
                    if (ViewController.Instance.buyNowIsProductURL)
                    {
                        ab.gameObjectInstance.GetComponent<UISprite>().spriteName = "open_website";
                    }
                    else
                    {
                        ab.gameObjectInstance.GetComponent<UISprite>().spriteName = "add_to_cart";
                    }
                }

                if (action == ViewController.SDGUIAction.ToggleBrowse && isVisible && AppController.Instance.hideBrowseButton)
                {
                    return;
                }

                ab.isVisible = isVisible;
                ab.gameObjectInstance.SetActive(isVisible);

                break;
            }
        }

        RefreshButtonGroups();
    }

    /// <summary>
    /// Within each group, visible buttons are stacked downward from y = 0 in steps of
    /// oneButtonHeight. The group sprite's height becomes the stack total, and a group with no
    /// visible buttons is deactivated.
    /// </summary>
    private void RefreshButtonGroups()
    {
        int height = 0;
        int fullButtonHeight = 0;
        int buttonCount = 0;

        for (int i = 0; i < buttonGroups.Count; i ++)
        {
            height = 0;

            // Only the second group is moved, to sit below the buttons counted so far. For
            // example, on a phone with two buttons above it, y = -115 - 212 - 30 = -357.
            if (i == 1)
            {
                if (isTablet)
                {
                    buttonGroups[i].transform.localPosition = new Vector3(-77, -105 - (buttonCount * 68) - 25, 0);
                }
                else
                {
                    buttonGroups[i].transform.localPosition = new Vector3(-77, -115 - (buttonCount * 106) - 30, 0);
                }
            }

            foreach (ActionButton ab in actionButtons)
            {
                if (ab.buttonGroup == buttonGroups[i].name && ab.isVisible)
                {
                    ab.gameObjectInstance.transform.localPosition = new Vector3(0, -height, 0);
                    height += oneButtonHeight;
                    buttonCount++;
                }
            }

            if (height == 0)
            {
                buttonGroups[i].SetActive(false);
            }
            else if (!buttonGroups[i].activeSelf)
            {
                buttonGroups[i].SetActive(true);
            }

            buttonGroups[i].GetComponent<UISprite>().height = height;
            fullButtonHeight += height;
        }
    }
}
