/*
 * Lets subclasses handle PureMVC notifications by marking public methods with a NotifyMethod
 * attribute instead of overriding HandleNotification. ListNotificationInterests builds a
 * name-to-method map by reflection, and HandleNotification uses it to dispatch each notification
 * body.
 */
using UnityEngine;
using System.Collections;
using PureMVC.Patterns;
using PureMVC.Interfaces;
using System.Reflection;
using System;
using System.Collections.Generic;

namespace JallaTor.Application
{
	public class BaseMediator:Mediator
	{

		private Dictionary<string,MethodInfo> m_notifyMethods = new Dictionary<string, MethodInfo>();
		public BaseMediator (string name):base(name)
		{
		}

		/// <summary>
		/// Names not in the map are ignored. The map is empty until ListNotificationInterests has
		/// run. The target method must take exactly one parameter that accepts the body, or Invoke
		/// throws.
		/// </summary>
		public override void HandleNotification (INotification notification)
		{
			if(m_notifyMethods.ContainsKey(notification.Name)){
				object[] param = new object[1];
				param[0] = notification.Body;
				m_notifyMethods[notification.Name].Invoke(this,param);
			}
		}

		public override IList<string> ListNotificationInterests ()
		{
			// The map is rebuilt from scratch on every call, so repeated calls do not add
			// duplicate keys.
			m_notifyMethods.Clear();
			List<string> notifyList = new List<string>();
			Type type = this.GetType();
			// GetMethods returns only public methods, including inherited ones, so non-public
			// handlers are never found.
			MemberInfo[] members = type.GetMethods();
			MethodInfo memberInfo;
			NotifyMethod attributeInfo;
			foreach (MemberInfo info in members) {
				memberInfo = info as MethodInfo;
				attributeInfo = Attribute.GetCustomAttribute(memberInfo,typeof(NotifyMethod)) as NotifyMethod;
				if(attributeInfo == null){
					continue;
				}
				// When two methods declare the same notification name, only the first one
				// reflection returns is kept.
				if(notifyList.Contains(attributeInfo.NotifyName)){
					continue;
				}
				notifyList.Add(attributeInfo.NotifyName);
				m_notifyMethods.Add(attributeInfo.NotifyName,memberInfo);
			}

			return notifyList;
		}




	}
}
