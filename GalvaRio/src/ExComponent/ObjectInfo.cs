/*
 * Holds a list of info strings on a GameObject, filled through SetInfo.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GalvaRio.ExComponent
{
    public class ObjectInfo : MonoBehaviour
    {
        [SerializeField] protected List<string> infoList = null;

        /// <summary>
        /// 设置ObjectInfo的相关信息
        /// </summary>
        /// <param name="clear">是否先清空之前的信息</param>
        /// <param name="infos">需要设置的信息</param>
        public void SetInfo(bool clear, params string[] infos)
        {
            // A missing list is created, so clear matters only for an existing list. Clearing
            // happens before the null check, so SetInfo(true, null) just empties the list.
            if (infoList == null)
                infoList = new List<string>();
            else if (clear)
                infoList.Clear();

            if (infos == null)      // 没有信息需要添加
                return;
            foreach (var info in infos)
                infoList.Add(info);
        }
    }
}
