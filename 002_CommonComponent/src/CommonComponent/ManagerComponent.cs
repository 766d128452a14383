/*
 * Base class that gives each manager type T a singleton, found or created on first use of
 * Instance. The lookup order is: the cached instance, then a T on or under the GameObject tagged
 * Manager (adding T to that object if none exists), then a new GameObject named after T. Each
 * closed generic type has its own static field, so every manager type is cached separately.
 */
using System;
using UnityEngine;

namespace CommonComponent
{
    public class ManagerComponent <T> : MonoBehaviour
        where T : Component
    {
        static private T m_instance;
        static public T Instance
        {
            get
            {
                if (null == ManagerComponent<T>.m_instance)
                {
                    GameObject go = GameObject.FindGameObjectWithTag("Manager");
                    if (null != go)
                    {
                        ManagerComponent<T>.m_instance = go.GetComponentInChildren<T>();

                        if (null == ManagerComponent<T>.m_instance)
                        {
                            ManagerComponent<T>.m_instance = go.AddComponent<T>();
                        }

                        return ManagerComponent<T>.m_instance;
                    }

                    go = new GameObject(typeof(T).Name);
                    if (null != go)
                    {
                        ManagerComponent<T>.m_instance = go.AddComponent<T>();
                    }
                    else
                    {
                        throw new System.Exception("Create game object failed while using singleton of " + typeof(T).Name);
                    }
                }

                return ManagerComponent<T>.m_instance;
            }
        }
    }
}
