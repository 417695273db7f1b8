// Stand-in for the game's ZRoutedRpc: named calls routed between peers. A call reaches the
// handlers registered under its name on this peer, with the caller's uid as the sender; a call for
// another game (a peer's uid, or everybody and so each connected peer) goes out as a line printed
// for that game's program to take (its route command): route TO FROM METHOD, then each parameter,
// a package, in base64 (or, when long, @ and the file it is written to).
using System;
using System.Collections.Generic;

public class ZRoutedRpc
{
    public static long Everybody = 0L;
    public static ZRoutedRpc instance;

    private readonly Dictionary<int, RoutedMethod> m_functions = new Dictionary<int, RoutedMethod>();
    private readonly bool m_server;
    private long m_id;
    // The packages written to files so far.
    private int m_written;

    public ZRoutedRpc(bool server)
    {
        instance = this;
        m_server = server;
    }

    public void SetUID(long uid) { m_id = uid; }

    public void Register(string name, Action<long> f) { m_functions[name.GetStableHashCode()] = new RoutedMethod(f); }
    public void Register<T>(string name, Action<long, T> f) { m_functions[name.GetStableHashCode()] = new RoutedMethod(f); }
    public void Register<T, U>(string name, Action<long, T, U> f) { m_functions[name.GetStableHashCode()] = new RoutedMethod(f); }
    public void Register<T, U, V>(string name, Action<long, T, U, V> f) { m_functions[name.GetStableHashCode()] = new RoutedMethod(f); }
    public void Register<T, U, V, B>(string name, Action<long, T, U, V, B> f) { m_functions[name.GetStableHashCode()] = new RoutedMethod(f); }

    public void Unregister(string name) { m_functions.Remove(name.GetStableHashCode()); }

    public void InvokeRoutedRPC(string methodName, params object[] parameters)
    {
        InvokeRoutedRPC(Everybody, methodName, parameters);
    }

    public void InvokeRoutedRPC(long targetPeerID, string methodName, params object[] parameters)
    {
        InvokeRoutedRPC(targetPeerID, ZDOID.None, methodName, parameters);
    }

    // A call that arrived from another peer: it reaches the handlers registered here, with that
    // peer's uid as the sender.
    public void HandleRoutedRPC(long sender, string methodName, params object[] parameters)
    {
        RoutedMethod method;
        if (m_functions.TryGetValue(methodName.GetStableHashCode(), out method)) method.Invoke(sender, parameters);
    }

    // A call for an object goes to that object's own registered handlers; any other call goes to
    // the handlers registered here, and out to the other games it is for.
    public void InvokeRoutedRPC(long targetPeerID, ZDOID targetZDO, string methodName, params object[] parameters)
    {
        if (targetZDO.IsNone() && targetPeerID == Everybody && ZNet.instance != null)
            foreach (ZNetPeer peer in ZNet.instance.GetPeers()) Send(peer.m_uid, methodName, parameters);
        if (targetPeerID != Everybody && targetPeerID != m_id)
        {
            if (targetZDO.IsNone()) Send(targetPeerID, methodName, parameters);
            return;
        }
        if (!targetZDO.IsNone())
        {
            ZDO zdo = ZDOMan.instance != null ? ZDOMan.instance.GetZDO(targetZDO) : null;
            ZNetView view = zdo != null && ZNetScene.instance != null ? ZNetScene.instance.FindInstance(zdo) : null;
            if (view != null) view.HandleRoutedRPC(m_id, methodName, parameters);
            return;
        }
        RoutedMethod method;
        if (m_functions.TryGetValue(methodName.GetStableHashCode(), out method)) method.Invoke(m_id, parameters);
    }

    private void Send(long target, string methodName, object[] parameters)
    {
        string line = "route " + target + " " + m_id + " " + methodName;
        foreach (object parameter in parameters ?? new object[0])
        {
            // A terminal takes a pasted line only a few hundred characters long: a longer package
            // is written to a file, which the line names as @PATH.
            string package = ((ZPackage)parameter).GetBase64();
            if (package.Length > 400)
            {
                string file = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "route-" + m_id + "-" + ++m_written + ".txt");
                System.IO.File.WriteAllText(file, package);
                package = "@" + file;
            }
            line += " " + package;
        }
        System.Console.WriteLine(line);
    }
}

// One registered handler: calls the delegate with the sender first, then the parameters, each
// passed as a fresh copy of what was sent (packages are re-read from their start, as a receiver
// reads a package off the wire).
public class RoutedMethod
{
    private readonly Delegate m_action;

    public RoutedMethod(Delegate action) { m_action = action; }

    public void Invoke(long sender, object[] parameters)
    {
        parameters = parameters ?? new object[0];
        Type[] types = m_action.GetType().GetGenericArguments();
        object[] args = new object[types.Length];
        args[0] = sender;
        for (int i = 1; i < types.Length; i++)
        {
            object value = i - 1 < parameters.Length ? parameters[i - 1] : null;
            if (value is ZPackage pkg) value = new ZPackage(pkg.GetArray());
            else if (value != null && !types[i].IsInstanceOfType(value) && value is IConvertible) value = Convert.ChangeType(value, types[i]);
            args[i] = value;
        }
        try { m_action.DynamicInvoke(args); }
        catch (System.Reflection.TargetInvocationException e) { UnityEngine.Debug.LogException(e.InnerException ?? e); }
    }
}
