using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class CustomizationCamera : MonoBehaviour {

	void Start () {
        
        currentStatus = PlayerCustomization.VIEWSTATUS.DEFAULT;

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
        camera.transform.position = defaultPosition;
        camera.transform.rotation = Quaternion.Euler(defaultRotation.x, defaultRotation.y, defaultRotation.z);

        viewingBall = false;
        _moving = false;
    }

    IEnumerator LerpToViewPosition(float seconds)
    {
        _moving = true;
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
        while ((lerp/seconds) < 1)
        {
            lerp += Time.deltaTime;
            camera.transform.position = Vector3.Lerp(currentPosition, targetPosition, lerp/seconds);
            camera.transform.rotation = Quaternion.Lerp(currentRotation, targetRotation, lerp/seconds);
            yield return new WaitForEndOfFrame();

        }
        
        camera.transform.position = targetPosition;
        camera.transform.rotation = targetRotation;
        PlayerCustomization.ActivateRaycasts();
        _moving = false;
    }
}
