/*
 * Each LateUpdate, maps the real mouse position onto the render-texture canvas, raycasts the UI at
 * that mapped point, and turns the hits into pointer messages sent up the hierarchy with
 * SendMessageUpwards. objectFound holds the hovered object across frames, and objectFoundClick
 * holds the object that received the press. The clicked and dragging flags carry a press through
 * to its drag and release. Start must run first, because it creates the single PointerEventData
 * that every message reuses.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using QuavaVex.Services;

public class MousePositionScaler : MonoBehaviour
{
	public RenderTexture RenderTexture;
	public Canvas canvas;
	public Canvas canvasRTT;
	public Camera ScreenSpaceUICam;
	public RectTransform mouseGraphic;
	public RectTransform mouseGraphicRender;
	public RectTransform mouseGraphicRenderOffset;
	public int screenX;
	public int screenY;
	public float canvasX;
	public float canvasY;
	public float canvasRTTX;
	public float canvasRTTY;
	public float mouseScaleFactorX = 1f;
	public float mouseScaleFactorY = 1f;
	public float mouseScaleDistanceX;
	public float mouseScaleDistanceY;
	public float tempX;
	public float tempY;
	public float tempAspectRatio;

	/// <summary>
	/// Created once in Start and reused each frame, so pressPosition and dragging persist between
	/// frames.
	/// </summary>
	PointerEventData m_PointerEventData;
	[SerializeField]
	EventSystem eventSystem;

	public int objectFoundID;
	public GameObject objectFound;
	public GameObject objectFoundClick;
	public bool clicked = false;
	public bool dragging = false;

	// Start is called before the first frame update
	void Start()
    {
		eventSystem = EventSystem.current;
		m_PointerEventData = new PointerEventData(eventSystem);
	}

    // Update is called once per frame
    void LateUpdate()
    {
		screenX = Screen.width;
		screenY = Screen.height;

		canvasX = canvas.pixelRect.width;
		canvasY = canvas.pixelRect.height;

		canvasRTTX = canvasRTT.pixelRect.width;
		canvasRTTY = canvasRTT.pixelRect.height;

		// Ratio of render canvas to screen, e.g. 1280/1920 = 0.667 and 720/1080 = 0.667.
		mouseScaleFactorX = canvasRTTX / screenX;
		mouseScaleFactorY = canvasRTTY / screenY;

		// Pixel gap between screen and render canvas, e.g. 1920 - 1280 = 640 and 1080 - 720 = 360.
		mouseScaleDistanceX = screenX - canvasRTTX;
		mouseScaleDistanceY = screenY - canvasRTTY;

		tempAspectRatio = screenX / screenY;

		var tempMousePos = Input.mousePosition;
		// Both graphics start at the world point under the real mouse; only mouseGraphicRender is
		// rescaled below.
		mouseGraphicRender.transform.position = ScreenSpaceUICam.ScreenToWorldPoint(tempMousePos);
		mouseGraphicRenderOffset.transform.position = ScreenSpaceUICam.ScreenToWorldPoint(tempMousePos);
		
		// Scales the local offset and shifts it by half the gap, both in render-canvas units: with
		// local x 960, factor 0.667 and gap 640, tempX = 640 - 213.3 = 426.7.
		tempX = ((mouseGraphicRender.transform.localPosition.x * mouseScaleFactorX) - (mouseScaleDistanceX / 2 * mouseScaleFactorX));
		tempY = ((mouseGraphicRender.transform.localPosition.y * mouseScaleFactorY) - (mouseScaleDistanceY / 2 * mouseScaleFactorY));
		mouseGraphicRender.transform.localPosition = new Vector3(tempX, tempY, mouseGraphicRender.transform.position.z);


		// Adds half the render canvas size to tempX and tempY, e.g. 426.7 + 640 = 1066.7, and the
		// raycast uses this point.
		m_PointerEventData.position = new Vector3(tempX + (canvasRTTX/2), tempY + (canvasRTTY/2), 0);


		// RAYCAST
		List<RaycastResult> results = new List<RaycastResult>();
		eventSystem.RaycastAll(m_PointerEventData, results);

		// All button handling below runs only while the raycast hits something; otherwise only the
		// hover is cleared.
		if (results.Count > 0)
		{
			// Instance IDs tell whether the topmost hit changed; on a change, exit goes to the old
			// object before enter goes to the new one.
			if (objectFoundID != results[0].gameObject.GetInstanceID())
			{
				ErrorInformer.AddMessage("hitting new object: " + results[0].gameObject.name);
				if (objectFound != null)
				{
					SendOnPointerExit(objectFound);
				}

				objectFoundID = results[0].gameObject.GetInstanceID();
				objectFound = results[0].gameObject;

				SendOnPointerEnter(objectFound);
			}

			// test Dragging
			if(Input.GetMouseButton(0) && clicked)
			{
				// A drag begins only once the pointer has moved away from where it was pressed.
				if (!dragging && m_PointerEventData.position != m_PointerEventData.pressPosition)
				{
					// Begin goes to the hovered object, while drag and end go to the object that
					// was pressed.
					SendOnPointerDragBegin(objectFound);
					dragging = true;
				}

				if (dragging)
				{
					SendOnPointerDrag(objectFoundClick);
				}
			}

			// test Click
			if (Input.GetMouseButtonDown(0))
			{
				m_PointerEventData.button = PointerEventData.InputButton.Left;

				SendOnPointerDown(objectFound);
				clicked = true;
			}

			// A release ends any drag first, then sends up and clears clicked and dragging.
			if (Input.GetMouseButtonUp(0))
			{
				if (dragging)
				{
					SendOnPointerDragEnd(objectFoundClick);
				}

				SendOnPointerUp();
			}
		}
		else
		{
			if (objectFound != null)
			{
				SendOnPointerExit(objectFound);
			}

			// -1 stands for no hover, so the next hit is always treated as a new object.
			objectFoundID = -1;
			objectFound = null;
		}

		// The plain cursor graphic follows the raw, unscaled mouse position.
		mouseGraphic.transform.position = new Vector3(Input.mousePosition.x, Input.mousePosition.y, mouseGraphic.transform.position.z);


	}

	void SendOnPointerDown(GameObject gameObjectToSendFrom)
	{
		ErrorInformer.AddMessage("Clicking " + gameObjectToSendFrom.name);
		objectFoundClick = gameObjectToSendFrom;
		// Stores the press point that the drag check compares against.
		m_PointerEventData.pressPosition = m_PointerEventData.position;
		gameObjectToSendFrom.SendMessageUpwards("OnPointerDown", m_PointerEventData, SendMessageOptions.DontRequireReceiver); 
		gameObjectToSendFrom.SendMessageUpwards("OnPointerClick", m_PointerEventData, SendMessageOptions.DontRequireReceiver);
	}

	void SendOnPointerDragBegin(GameObject gameObjectToSendFrom)
	{
		ErrorInformer.AddMessage("Drag begin: " + gameObjectToSendFrom.name);
		m_PointerEventData.dragging = true;
		m_PointerEventData.pointerDrag = gameObjectToSendFrom;
		// Resets the press point to where the drag started.
		m_PointerEventData.pressPosition = m_PointerEventData.position;
		gameObjectToSendFrom.SendMessageUpwards("OnBeginDrag", m_PointerEventData, SendMessageOptions.DontRequireReceiver);
		gameObjectToSendFrom.SendMessageUpwards("OnMouseDrag", m_PointerEventData, SendMessageOptions.DontRequireReceiver);
	}
	void SendOnPointerDrag(GameObject gameObjectToSendFrom)
	{
		ErrorInformer.AddMessage("Dragging: " + gameObjectToSendFrom.name);
		gameObjectToSendFrom.SendMessageUpwards("OnDrag", m_PointerEventData, SendMessageOptions.DontRequireReceiver);
		gameObjectToSendFrom.SendMessageUpwards("OnMouseDrag", m_PointerEventData, SendMessageOptions.DontRequireReceiver);
	}
	void SendOnPointerDragEnd(GameObject gameObjectToSendFrom)
	{
		ErrorInformer.AddMessage("Drag end: " + gameObjectToSendFrom.name);
		m_PointerEventData.dragging = false;
		m_PointerEventData.pointerDrag = null;
		gameObjectToSendFrom.SendMessageUpwards("OnEndDrag", m_PointerEventData, SendMessageOptions.DontRequireReceiver);
	}
	void SendOnPointerUp()
	{
		if (objectFoundClick != null)
		{
			ErrorInformer.AddMessage("pointer up from: " + objectFoundClick.name);
			objectFoundClick.SendMessageUpwards("OnPointerUp", m_PointerEventData, SendMessageOptions.DontRequireReceiver);
		}
		clicked = false;
		dragging = false;
	}
	void SendOnPointerOver(GameObject gameObjectToSendFrom)
	{
		ErrorInformer.AddMessage("hovering over: " + gameObjectToSendFrom.name);
		gameObjectToSendFrom.SendMessageUpwards("OnPointerOver", m_PointerEventData, SendMessageOptions.DontRequireReceiver);
		gameObjectToSendFrom.SendMessageUpwards("OnMouseOver", m_PointerEventData, SendMessageOptions.DontRequireReceiver);
	}

	void SendOnPointerEnter(GameObject gameObjectToSendFrom)
	{
		gameObjectToSendFrom.SendMessageUpwards("OnPointerEnter", m_PointerEventData, SendMessageOptions.DontRequireReceiver);
	}


	void SendOnPointerExit(GameObject gameObjectToSendFrom)
	{
		gameObjectToSendFrom.SendMessageUpwards("OnPointerExit", m_PointerEventData, SendMessageOptions.DontRequireReceiver);
	}
}
