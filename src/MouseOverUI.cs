using System;
using System.Linq;
using AwesomeCharts;
using Race_Hub_Scripts.SimSportsDevices.XML;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Added to each chart data point. It hit-tests the cursor against this rect every frame and sends
/// hover, drag, release and delete events to the chart wrapper for this point's list index.
/// </summary>
public class MouseOverUI : MonoBehaviour
{
    RectTransform _gameObjectRect;
    LineChartWrapper _lineChartWrapper;
    LineEntryIdicator _indicator;
    int _listIndex;
    bool _notOverDataPoint;
    LineEntryIdicator _firstDatapoint;

    void Start()
    {
        //sets this gameobject's recttransform to a variable to be used throughout the script
        if (gameObject.GetComponent<RectTransform>() == null)
        {
            gameObject.AddComponent<RectTransform>();
            _gameObjectRect = gameObject.GetComponent<RectTransform>();
        }
        else
        {
            _gameObjectRect = gameObject.GetComponent<RectTransform>();
        }
    }

    //Checks if this gameobject is overlapped by the cursor
    void Update()
    {
        // CoroutineInformation must run before the first Update, since the wrapper is not set
        // until then.
        if (_lineChartWrapper.wrapperEnabled)
        {
            MouseOver();
        }
    }

    //Sends this instance of the creator script's information to this gameobject
    public void CoroutineInformation(LineChartWrapper lineChartWrapper, LineEntryIdicator indicator, int listIndex)
    {
        _lineChartWrapper = lineChartWrapper;
        _indicator = indicator;
        _listIndex = listIndex;

        //hides the square of this instance if it's the origin
        if (_listIndex == 0)
        {
            GetComponent<Image>().enabled = false;
        }

        //Sets the colour values of the _indicator
        var colorBlock = _indicator.button.colors;
        _indicator.button.colors = colorBlock;
        var listIndexAndIndicatorObjectPair = new SerializableKeyValuePair<int, LineEntryIdicator>()
        {
            Key = listIndex,
            Val = _indicator
        };
        // Registers this point so the wrapper can look up its indicator by list index.
        lineChartWrapper.indicatorList.Add(listIndexAndIndicatorObjectPair);
    }

    //Checks if the cursor is overlapping itself
    void MouseOver()
    {
        // Uses screen mouse coordinates directly, which assumes a screen-space overlay canvas.
        var localPoint = (Vector2)_gameObjectRect.InverseTransformPoint(Input.mousePosition);
        
        if (_gameObjectRect.rect.Contains(localPoint))
        {
            _lineChartWrapper.CalculatePercentageCoordinate(_indicator.entry);

            if (Input.GetMouseButtonDown(0))
            {
                _lineChartWrapper.GraphPointSetterStart(_listIndex);
            }

            if (Input.GetMouseButtonUp(0))
            {
                _lineChartWrapper.ResetDataPointsState();
            }
            
            // Right mouse release deletes this point. Index 0 can be deleted too, though its
            // square is hidden.
            if (Input.GetMouseButtonUp(1))
            {
                _lineChartWrapper.DeleteDataPoint(_listIndex);
            }
            
            _lineChartWrapper.IsOverDataPoint = true;
            _lineChartWrapper.HoverIndex = _listIndex;
            _notOverDataPoint = true;
        }
        else
        {
            
            // Hover is kept while a point is being dragged, so a drag moving faster than the
            // cursor can follow does not drop the hover state. Only the point that last set the
            // hover clears it.
            if(_notOverDataPoint && !_lineChartWrapper.currentlyDraggingPoint)
            {
                _notOverDataPoint = false;
                _lineChartWrapper.IsOverDataPoint = false;
            }
        }
        
    }
}
