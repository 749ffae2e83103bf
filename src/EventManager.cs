/*
 * Keeps string keys and delegates in two parallel lists that share indexes. init must run before
 * any other static call, because every method goes through the single instance. Each listener
 * registered under a key fires, in the order it was added, including duplicates.
 */
using UnityEngine;
using System.Collections.Generic;

public class EventManager{
	List<string> events;
	List<System.Delegate> delegates;
	static EventManager instance;
	
	public delegate void Callback();
	public delegate void Callback<T>(T arg1);
	
	public EventManager(){
		events = new List<string>();
		delegates = new List<System.Delegate>();
	}
	
	public static void init(){
		instance = new EventManager ();
	}
	
	public static void addListener (string key, Callback callback){
		instance.events.Add (key);
		instance.delegates.Add (callback);
	}
	public static void addListener<T>(string key, Callback<T> callback){
		instance.events.Add (key);
		instance.delegates.Add (callback);
	}
	
	public static void removeListener (string key){
		for(int i=0; i<instance.events.Count;i++){
			if(instance.events[i].Equals (key)){
				instance.events.RemoveAt (i);
				instance.delegates.RemoveAt (i);
				// Steps back so the entry that shifted into slot i is also checked.
				i--;
			}
		}
	}

	public static void call<T>(string key, T param){
		for(int i=0; i<instance.events.Count;i++){
			if(instance.events[i].Equals (key)){
				// Throws if this key was registered with a different callback type.
				Callback<T> call = (Callback<T>)instance.delegates[i];
				call(param);
			}
		}
	}
	//call with no delegates
	public static void call(string key){
		for(int i=0; i<instance.events.Count;i++){
			if(instance.events[i].Equals (key)){
				Callback call = (Callback)instance.delegates[i];
				call();
			}
		}
	}
}
