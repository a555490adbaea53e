/*
 * Eases head look-at IK on its Animator toward 1 at one unit per second while ani_con allows it,
 * dropping to zero otherwise, and passes animation events to ani_con's bullet spawning.
 */
using UnityEngine;

public class ani_ik_con : MonoBehaviour {
	public Vector3 pos;
	public Animator animator;

	public bool canlook;
	public float weight;
	public ani_con ani_con;
	// Use this for initialization
	void Start () {
		animator = GetComponent<Animator> ();
	}
	void OnAnimatorIK(int layerIndex){
		if (animator && canlook) {
						weight = Mathf.MoveTowards (weight, 1.0f, Time.deltaTime);
						animator.SetLookAtPosition (pos);
						animator.SetLookAtWeight (weight, weight * 0.4f, 1.0f, 0.0f, 1.0f);
				}else{
					weight=0;
				}
	}
	void event_attack(int id){
		ani_con.ani_born_attack_bullet (id);
	}
	void event_super(int id){
		ani_con.ani_born_super_bullet (id);
	}
}
