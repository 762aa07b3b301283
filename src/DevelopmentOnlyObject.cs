/*
 * Shows m_developmentObject only in developer builds and m_buildObject only in other builds.
 * Either one may be left unassigned.
 */
using UnityEngine;

public class DevelopmentOnlyObject : MonoBehaviour
{
	public GameObject m_developmentObject;
	public GameObject m_buildObject;

	void Start() {
		if(m_developmentObject != null) {
			m_developmentObject.SetActive(DebugControllerEngine.DEVELOPER_BUILD);
		}
		if(m_buildObject != null) {
			m_buildObject.SetActive(!DebugControllerEngine.DEVELOPER_BUILD);
		}
	}
}
