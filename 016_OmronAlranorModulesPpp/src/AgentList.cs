/*
 * Keeps the process-wide registry of PPP agents: a dictionary keyed by each agent's AgentName and
 * guarded by a lock on that dictionary. Add registers an agent only if its name is new. Find looks
 * an agent up by name, or by a group and hardware key turned into a name. Values hands out a
 * copied list, so callers can iterate without holding the lock while other threads add entries.
 * Initialize empties the registry; nothing here removes a single agent.
 */
using System;
using System.Collections.Generic;
using Omron.Alranor.Modules.Ppp;

namespace Omron.Alranor.Modules.Ppp
{
    /// <summary>
    /// PPPエージェントを管理するリストクラスです。
    /// </summary>
    public static class AgentList
    {
        /// <summary>
        /// リストの実体はAgentListクラス内に持たせます。
        /// </summary>
        static private Dictionary<String, IPppAgent> list = new Dictionary<String, IPppAgent>();

        /// <summary>
        /// リストに登録されているPPPエージェント一覧を
        /// 新しく生成したリストに格納して返します。
        /// </summary>
        public static List<IPppAgent> Values
        {
            get
            {
                // ロックを取得して、リストのコピーを生成する
                List<IPppAgent> agentList;

                // Copying inside the lock gives a snapshot, so the shutdown and WCF code that loop
                // over Values can run while other threads still call Add.
                lock (list)
                {
                    // PPPエージェントの一覧を新しく生成したリストに格納して返します。
                    agentList = new List<IPppAgent>(list.Values);
                }

                return agentList;
            }
        }

        /// <summary>
        /// PPPエージェント一覧を初期化するメソッドです。
        /// </summary>
        public static void Initialize()
        {
            lock (list)
            {
                list.Clear();
            }
        }

        /// <summary>
        /// PPPエージェントを追加するメソッドです。
        /// </summary>
        /// <param name="agent">追加するエージェント</param>
        public static bool Add(IPppAgent agent)
        {
            // A null agent is rejected before the lock is taken, so the dictionary never sees it.
            if (agent == null)
            {
                throw new ArgumentNullException();
            }

            bool res;

            // The ContainsKey check runs under the same lock as the insert, so two threads adding
            // the same name cannot both succeed: the first wins, the existing entry is kept and
            // the second caller gets false.
            lock (list)
            {
                // すでに枠が存在していたら、何も行わない
                if (list.ContainsKey(agent.AgentName))
                {
                    PppLogger.AgentManTrace.Trace(
                        "AgentList : Cannot Add " + agent.AgentName);
                    res = false;
                }
                else
                {
                    // 枠を作成して、エントリを追加する
                    list.Add(agent.AgentName, agent);
                    PppLogger.AgentManTrace.Trace(
                        "AgentList : Add " + agent.AgentName);
                    res = true;
                }
            }

            return res;
        }

        /// <summary>
        /// PPPエージェントを検索し、見つかった場合は、そのインスタンスを返します。
        /// </summary>
        /// <param name="agentName">検索対象のAgentName</param>
        /// <returns></returns>
        public static IPppAgent Find(String agentName)
        {
            if (agentName == null)
            {
                throw new ArgumentNullException();
            }

            IPppAgent agent = null;

            lock (list)
            {
                // A missing name is not an error here: it is traced and null is returned, and the
                // agent manager uses that null to decide whether to create an agent or skip it.
                if (list.ContainsKey(agentName))
                {
                    PppLogger.AgentManTrace.Trace(
                        "AgentList : Find " + agentName);
                    agent = list[agentName];
                }
                else
                {
                    PppLogger.AgentManTrace.Trace(
                        "AgentList : Cannot Find " + agentName);
                }
            }

            return agent;
        }

        /// <summary>
        /// PPPエージェントを検索し、見つかった場合は、そのインスタンスを返します。
        /// </summary>
        /// <param name="Group"></param>
        /// <param name="HardwareKey"></param>
        public static IPppAgent Find(String Group, String HardwareKey)
        {
            // Both overloads end at the same dictionary, so an agent found here is the one
            // registered under the generated name.
            return Find(PppAgentNameGenerator.GenerateAgentName(Group, HardwareKey));
        }
    }
}
