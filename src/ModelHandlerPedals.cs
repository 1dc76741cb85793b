using UnityEngine;

/// <summary>
/// The 3D pedal model of the pedals page: shows or hides it and moves it between its base place
/// and the fixed place some panels show it in.
/// </summary>
public class ModelHandlerPedals : MonoBehaviour
{
    [SerializeField]
    private GameObject pedalModel;
    [SerializeField]
    private Transform baseTransform;
    [SerializeField]
    private Transform fixedTransform;

    public void PedalModelSetActive(bool active)
    {
        pedalModel.SetActive(active);
    }

    public void MoveToBaseTransform()
    {
        MoveTo(baseTransform);
    }

    public void MoveToFixedTransform()
    {
        MoveTo(fixedTransform);
    }

    private void MoveTo(Transform target)
    {
        pedalModel.transform.position = target.position;
        pedalModel.transform.rotation = target.rotation;
    }
}
