/*
 * Animates a circular spinner by rewriting a BuildCircleMesh's start and end angles every frame:
 * the arc grows from 0, then shrinks toward 360, and the cycle repeats. It can also scale itself
 * to the screen and take its color from AppController.
 */
using UnityEngine;

public class Loader : MonoBehaviour
{

    public BuildCircleMesh circle;
    float prog = 0;
    bool opening = false;
    public bool readColorFromAppController;
    public bool isUnderPanelControllerHierarchy = true;

    void Start()
    {
        if (!isUnderPanelControllerHierarchy)
			ScaleToFitResolution();

        if (readColorFromAppController)
            transform.renderer.sharedMaterial.SetColor("_Color", AppController.Instance.loaderColor);
    }

	protected void ScaleToFitResolution()
	{
		if (circle != null)
		{
			float scaleValue = 1;

			// The smaller of the width and height ratios is used, so the spinner fits in both
			// dimensions.
			if (Screen.width / ViewController.referenceWidth < Screen.height / ViewController.referenceHeight)
			{
				scaleValue = Screen.width/ViewController.referenceWidth;
			}
			else
			{
				scaleValue = Screen.height/ViewController.referenceHeight;
			}

			transform.localScale *= scaleValue;
		}
	}

    void Update()
    {
        if (circle != null)
        {
            // The angle advances 400 degrees per second, so each half-cycle lasts about 0.9 s.
            // Passing 360 resets the angle to 0 and flips between the growing and shrinking
            // phases.
            prog += Time.deltaTime * 400;
            if (prog > 360)
            {
                prog = 0;
                opening = !opening;
            }

            if (opening)
            {
                circle.startAngle = 0;
                circle.endAngle = prog;
            }
            else
            {
                circle.startAngle = prog;
                circle.endAngle = 360;
            }
        }
    }
}
