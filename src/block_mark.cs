/*
 * Controls one destructible wall or bush: its visuals, its collision and its death and revival.
 * Awake picks one bush renderer at random and applies shadow choices from the graphics setting.
 * Start turns bushes according to the camera side. Bullets call tell_block_hit for a short scale
 * pulse, or tell_block_dead, which passes the hit to block_con. block_con then drives
 * block_do_dead and block_do_reborn, which swap renderers, the collider and the navmesh tag and
 * play effects. deadstate is 0 while the block is alive and otherwise holds the death kind passed
 * in.
 */
using System;
using System.Collections.Generic;
using System.Collections;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using UnityEngine;

public class block_mark : MonoBehaviour
{
	public int id;
	
	public Transform block_root;
	public Renderer[] bush_render;
	public Renderer bush_shadow;
	public int bush_id;
	public Renderer wall_render;
	public Renderer prop_render;
	
	public block_con block_con;
	public bool isbush=false;
	public Vector3 pos;
	
	//dead=2 for real, dead=1 for fake, 3 for net
	//reborn
	public int deadstate = 0;
	public float deadtime = 0f;
	
	private void Awake()
	{
		// Finds a controller when none was assigned; block_con's own Start fills this field only
		// when caching is on.
		if(!this.block_con)
		{
			//没有电源箱，就去找一个，不确定是否要常常Find
			this.block_con = FindObjectOfType<block_con>();
		}
		
		// The index is drawn from the whole bush_render array, but the lines below switch indices
		// 0 to 2 directly, so a bush needs at least three renderers.
		bush_id = UnityEngine.Random.Range(0,bush_render.Length);
		if(isbush)
		{
			bush_render[0].enabled=false;
			bush_render[1].enabled=false;
			bush_render[2].enabled=false;
			bush_render[bush_id].enabled=true;
			
			//graphic 0 低
			if(bs_class.player_data != null)
			{
				// Only graphic level 0 shows the separate bush shadow. With no player_data, the
				// shadow keeps its scene state.
				if(bs_class.player_data.player_settings.graphic==0)
				{
					bush_shadow.enabled=true;
				}
				else{
					bush_shadow.enabled=false;
				}
			}
		}
		
		//低，关闭光照接受
		if(bs_class.player_data!= null && bs_class.player_data.player_settings.graphic>1 && wall_render)
		{
			wall_render.receiveShadows=false;
			wall_render.shadowCastingMode=UnityEngine.Rendering.ShadowCastingMode.Off;
		}
		
		pos = transform.position;
		
	}
	private void Start()
	{
		//注意这句话一定要放在Start，否则报错
		if(isbush)
		{
			if(scene_manager.cam_reversed)
			{
				transform.eulerAngles = new Vector3(0f,0f,0f);
			}
			else{
				transform.eulerAngles = new Vector3(0f,180f,0f);
			}
		}
	}
	
	//被子弹打中，响一声但不死掉
	public void tell_block_hit()
	{
		StartCoroutine(block_hit_ani());
	}
	/// <summary>
	/// Scales the root from 1.15 back to 1 in five 0.02-second steps, a pulse of roughly 0.1
	/// seconds.
	/// </summary>
	IEnumerator block_hit_ani()
	{
		block_root.transform.localScale = new Vector3(1.15f, 1.15f, 1.15f);
		yield return new WaitForSeconds(0.02f);
		block_root.transform.localScale = new Vector3(1.13f, 1.13f, 1.13f);
		yield return new WaitForSeconds(0.02f);
		block_root.transform.localScale = new Vector3(1.09f, 1.09f, 1.09f);
		yield return new WaitForSeconds(0.02f);
		block_root.transform.localScale = new Vector3(1.05f, 1.05f, 1.05f);
		yield return new WaitForSeconds(0.02f);
		block_root.transform.localScale = new Vector3(1.02f, 1.02f, 1.02f);
		yield return new WaitForSeconds(0.02f);
		block_root.transform.localScale = new Vector3(1f, 1f, 1f);
	}
	
	//被子弹打中，通知自己死掉
	public void tell_block_dead(bool isreal)
	{
		if(block_con)
		{
			block_con.block_con_dead(id,isreal,isbush);
		}
	}
	
	public void block_do_dead(int t)
	{
		// Only a living mark tears down its visuals, so repeated death calls do not replay the
		// effect or reset deadtime.
		if(deadstate == 0)
		{
			deadtime = Time.time;
			deadstate = t;//1为虚构，2为真实
			
			//墙面消失，地面的渲染显示出来
			if(prop_render)
				prop_render.enabled=true;
			
			//把伪装的草丛和墙体本看
			if(isbush)
			{
				bush_render[bush_id].enabled=false;
				bush_shadow.enabled=false;
			}
			else{
				wall_render.enabled=false;
			}
			
			//墙体的碰撞关闭，但
			GetComponent<Collider>().enabled=false;
			//没有碰撞上坡了，消失的墙体关闭导航，让寻路能通过
			if(GetComponent<NavMeshSourceTag>())
			{
				GetComponent<NavMeshSourceTag>().enabled=false;
			}
			
			//Jisi特效
			effect_manager.e.do_effect("js",transform.position,transform.forward,0f);
		}
		// A mark at state 1 can be raised to 3 without replaying anything, and deadtime keeps its
		// first value; state 2 is never overwritten.
		if(deadstate==1 && t > 2)
		{
			//真实度提升
			deadstate = t;
		}
	}
	public void block_do_reborn()
	{
		if(deadstate != 0)
		{
			//虚假的墙体如果重生，则把状态置空，同时鬼化闪电之类的会在消失后进行重生，所以判定2秒以内不重生
			if(Time.time-deadtime<2f && deadstate==2)
			{
			}
			else{
				deadstate = 0;
				
				//地面不可见
				if(isbush)
				{
					bush_render[bush_id].enabled=true;
					
					//graphic 0 低
					if(bs_class.player_data.player_settings.graphic==0)
					{
						bush_shadow.enabled=true;
					}
					else{
						bush_shadow.enabled=false;
					}
				}
				else{
					wall_render.enabled=true;
				}
				if(prop_render)
					prop_render.enabled=false;
				
				//碰撞开启
				GetComponent<Collider>().enabled=true;
				//寻路规避开启
				if(GetComponent<NavMeshSourceTag>())
				{
					GetComponent<NavMeshSourceTag>().enabled=true;
				}
				
				//重生动画
				if(isbush)
				{
					StartCoroutine(block_reborn_ani());
				}
			}
		}
	}
	IEnumerator block_reborn_ani()
	{
		// One random step of 0.02 to 0.05 seconds is shared by all five waits, so each revived
		// bush regrows at its own pace.
		float r = 0.02f+UnityEngine.Random.value*0.03f;
		
		block_root.transform.localScale = new Vector3(0.15f, 0.15f, 0.15f);
		yield return new WaitForSeconds(r);
		block_root.transform.localScale = new Vector3(0.73f, 0.73f, 0.73f);
		yield return new WaitForSeconds(r);
		block_root.transform.localScale = new Vector3(1.09f, 1.09f, 1.09f);
		yield return new WaitForSeconds(r);
		block_root.transform.localScale = new Vector3(1.25f, 1.25f, 1.25f);
		
		if(isbush)
		{
			//灌木特效
			effect_manager.e.do_effect("gh",transform.position,transform.forward,0f);
		}
		
		yield return new WaitForSeconds(r);
		block_root.transform.localScale = new Vector3(1.12f, 1.12f, 1.12f);
		yield return new WaitForSeconds(r);
		block_root.transform.localScale = new Vector3(1f, 1f, 1f);
	}
}
