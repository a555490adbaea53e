/*
 * Keeps a numbered registry of the scene's block_mark objects and tracks which of them are
 * destroyed. block_mark reports hits through block_con_dead. Deaths caused locally are queued in
 * dead_block or dead_bush, and check_block sends those queues through the manager's client.
 * block_con_data_net applies a received list of dead IDs: it kills the listed marks of one kind
 * and revives that kind's unlisted marks.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using UnityEngine;

[ExecuteInEditMode]

public class block_con : MonoBehaviour
{
	public bool do_cache = false;
	
	public int id_count = 0;
	public List<block_mark> block_mark_list;
	
	public lanridex_client_manager manager;
	public List<int> dead_block;
	public List<int> dead_bush;
	
	public float last_dead_block_time = 0f;

	
	public void Start()
	{
		//Find 
		manager = FindObjectOfType<lanridex_client_manager>();
		//Find版本有unity限制，Find不可以访问不活跃的对象，所以直接挂件去Find然后Invoke开启检查
		if(manager)
		{
			manager.block_con=this;
			// check_block is scheduled only when a manager exists, so without one neither the
			// timed revival nor the network send runs.
			InvokeRepeating("check_block",1f,0.1f);
		}
		
		//Mark Block ID
		if(do_cache)
		{
			block_mark[] bm_array = (FindObjectsOfType(typeof(block_mark)) as block_mark[]);
			block_mark_list = new List<block_mark>(bm_array);
			
			// IDs start at 1 because grab_id increments before returning: the first mark gets 1,
			// the second 2, in FindObjectsOfType order.
			id_count = 0;
			for(int i=0;i<block_mark_list.Count;i++)
			{
				//标记BlockMark的ID
				block_mark_list[i].id= grab_id();
				//标记Mark的BlockCon
				block_mark_list[i].block_con=this;
			}
		}
	}
	public int grab_id()
	{
		id_count++;
		return id_count;
	}
	public void add_block(block_mark b)
	{
		bool gotone=false;
		if(block_mark_list == null)
		{
			block_mark_list = new List<block_mark>();
		}
		else{
			for(int i=0;i<block_mark_list.Count;i++)
			{
				if(block_mark_list[i]==b)
				{
					gotone = true;
					break;
				}
			}
		}
		
		if(!gotone)
		{
			block_mark_list.Add(b);
		}
	}
	
	//墙被打坏
	public void block_con_dead(int id,bool isreal,bool isbush)
	{
		if(block_mark_list != null)
		{
			for(int i=0;i<block_mark_list.Count;i++)
			{
				if(block_mark_list[i].id == id)
				{
					if(isreal)
					{
						//本机打的
						block_mark_list[i].block_do_dead(2);
						if(isbush)
						{
							dead_bush.Add(id);
						}
						else{
							dead_block.Add(id);
						}
						// Every local kill pushes this time forward, so check_block holds both
						// queues until one second passes with no new kill, batching a burst into
						// one send.
						last_dead_block_time = Time.time;
					}
					else{
						//非本机运行
						block_mark_list[i].block_do_dead(1);
					}
					
					break;
				}
			}
		}
	}
	
	public void check_block()
	{
		//reborn dead block
		for(int i=0;i<block_mark_list.Count;i++)
		{
			if(block_mark_list[i].deadstate==1)
			{
				// Only state 1 times out after 3 seconds; a mark raised to 3 by network data stays
				// dead here.
				if(Time.time - block_mark_list[i].deadtime>3f)
				{
					block_mark_list[i].block_do_reborn();
				}
			}
		}
		
		//send dead block
		if(manager)
		{
			if(dead_block.Count>0 && Time.time-last_dead_block_time>=1f)
			{
				//墙体
				manager.lanridex_client.battle_data_block(lanridex_client.last_aid,dead_block,0);
				dead_block.Clear();
			}
		
			if(dead_bush.Count>0 && Time.time-last_dead_block_time>=1f)
			{
				//草丛
				manager.lanridex_client.battle_data_block(lanridex_client.last_aid,dead_bush,1);
				dead_bush.Clear();
			}
		}
	}
	
	//从联机获得草丛数据
	public void block_con_data_net(List<int> bids,bool isbush)
	{
		//获得
		for(int i=0;i<bids.Count;i++)
		{
			for(int j=0;j<block_mark_list.Count;j++)
			{
				// Marks at state 2 are skipped, while a mark at 1 is raised to 3 by block_do_dead.
				if(bids[i] == block_mark_list[j].id && block_mark_list[j].isbush==isbush && block_mark_list[j].deadstate < 2)
				{
					block_mark_list[j].block_do_dead(3);//从联机来的获得
				}
			}
		}
		
		//排除
		for(int i=0;i<block_mark_list.Count;i++)
		{
			// Unlisted bushes revive from any dead state, unlisted walls only from state 1, so a
			// list lacking a locally broken wall does not restore it.
			if(!bids.Contains(block_mark_list[i].id))
			{
				if(block_mark_list[i].deadstate != 0 && block_mark_list[i].isbush && isbush)
					block_mark_list[i].block_do_reborn();
				if(block_mark_list[i].deadstate == 1 && !block_mark_list[i].isbush && !isbush)
					block_mark_list[i].block_do_reborn();
			}
		}
	}
}
