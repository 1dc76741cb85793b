using TMPro;
using UnityEngine;

namespace UtilsGeneric
{
    /// <summary>
    /// A message label; its text component is set by the code that shows the message.
    /// </summary>
    public class RandomStringInText : MonoBehaviour
    {
        public TMP_Text text;
    }
}
