// Stand-in for the game's CameraEffects: the camera's post effects, here only its depth of field
// (on while forced, focused at least m_dofMinDistance away).
using UnityEngine;
using UnityEngine.PostProcessing;

public class CameraEffects : MonoBehaviour
{
    public static CameraEffects instance;

    public bool m_forceDof;
    public bool m_dofAutoFocus;
    public float m_dofMinDistance = 50f;

    private Behaviour m_dof;

    private void Awake()
    {
        instance = this;
        m_dof = GetComponent<PostProcessingBehaviour>();
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    private void Update()
    {
        if (m_dof != null && m_forceDof && !m_dof.enabled) m_dof.enabled = true;
    }
}
