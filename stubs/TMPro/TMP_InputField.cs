// Stand-in for TextMeshPro's input field (own code): the text as a plain field.
using UnityEngine;

namespace TMPro
{
    public class TMP_InputField : Behaviour
    {
        public string text = "";
    }
}
