/*
 * Moves the customization camera between preset viewpoints. ChangeStatus stores the requested view
 * and starts a one-second coroutine. That coroutine eases position and rotation toward the view,
 * snaps exactly onto it, and then calls PlayerCustomization to re-enable raycasts. Reset cancels
 * any such move and jumps straight to the equip view.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class CustomizationCamera : MonoBehaviour {

    public new Camera camera;
    public Vector3 equipViewPosition, equipViewRotation;
    public Vector3 skinViewPosition, skinViewRotation;
    public Vector3 ballViewPosition, ballViewRotation;
    public Vector3 bootViewPosition, bootViewRotation;
    public Vector3 backViewPosition, backViewRotation;

    private PlayerCustomization.VIEWSTATUS currentStatus;
    private Vector3 defaultPosition, defaultRotation;
    private bool viewingBall;
    private bool _moving;

	void Start () {
        
        currentStatus = PlayerCustomization.VIEWSTATUS.DEFAULT;

        // The default view is the equip view, yet Start places the camera at the skin view.
        defaultPosition = equipViewPosition;
        defaultRotation = equipViewRotation;

        camera.transform.position = skinViewPosition;
        camera.transform.rotation = Quaternion.Euler(skinViewRotation.x, skinViewRotation.y, skinViewRotation.z);

        viewingBall = false;
    }
	
    public void ChangeStatus(PlayerCustomization.VIEWSTATUS status)
    {
        currentStatus = status;

        StartCoroutine(LerpToViewPosition(1));
    }

    public void Reset()
    {
        // Because coroutines are stopped here, an interrupted move never reaches its
        // ActivateRaycasts call.
        StopAllCoroutines();
        camera.transform.position = defaultPosition;
        camera.transform.rotation = Quaternion.Euler(defaultRotation.x, defaultRotation.y, defaultRotation.z);

        viewingBall = false;
        _moving = false;
    }

    IEnumerator LerpToViewPosition(float seconds)
    {
        _moving = true;
        // The start pose is read from this component's own transform, while the writes go to
        // camera.transform. The two match only when the script sits on the camera object.
        Vector3 currentPosition = transform.position;
        Quaternion currentRotation = transform.rotation;

        Vector3 targetPosition = currentPosition;
        Quaternion targetRotation = currentRotation;

        switch (currentStatus)
        {

            case PlayerCustomization.VIEWSTATUS.BALL:
                targetPosition = ballViewPosition;
                targetRotation = Quaternion.Euler(ballViewRotation);
                break;
            case PlayerCustomization.VIEWSTATUS.BOOTS:
                targetPosition = bootViewPosition;
                targetRotation = Quaternion.Euler(bootViewRotation);
                break;
            case PlayerCustomization.VIEWSTATUS.SKIN:
                targetPosition = skinViewPosition;
                targetRotation = Quaternion.Euler(skinViewRotation);
                break;
            // NAME and DORSAL both use the back view. Any other status, DEFAULT included, returns
            // to the equip view.
            case PlayerCustomization.VIEWSTATUS.NAME:
                targetPosition = backViewPosition;
                targetRotation = Quaternion.Euler(backViewRotation);
                break;
            case PlayerCustomization.VIEWSTATUS.DORSAL:
                targetPosition = backViewPosition;
                targetRotation = Quaternion.Euler(backViewRotation);
                break;
            default:
                targetPosition = defaultPosition;
                targetRotation = Quaternion.Euler(defaultRotation);
                break;
        }

        float lerp = 0f;
        // lerp accumulates real frame time, so with seconds = 1 at 60 fps the move takes about 60
        // frames. The last step may push the fraction past 1, and Lerp clamps it.
        while ((lerp/seconds) < 1)
        {
            lerp += Time.deltaTime;
            camera.transform.position = Vector3.Lerp(currentPosition, targetPosition, lerp/seconds);
            camera.transform.rotation = Quaternion.Lerp(currentRotation, targetRotation, lerp/seconds);
            yield return new WaitForEndOfFrame();

        }
        
        camera.transform.position = targetPosition;
        camera.transform.rotation = targetRotation;
        PlayerCustomization.Instance.ActivateRaycasts();
        _moving = false;
    }
}
