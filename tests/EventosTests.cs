/*
 * Tests the scriptable event and value assets directly, without the scene or the server. Listeners
 * are hung under the base class's Raiz root, and the inherited Nuevo and Poner helpers are used.
 * The event tests check which listeners hear a raise and in what order, including listeners
 * switched off by hand or during a raise. For the typed events, the matching listener types and
 * the UnityAction shape of each Response are found through reflection. The value-asset test walks
 * each asset through arithmetic, clamping, timing, toggling and random picks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using UnityEngine;
using Xunit;

public class EventosTests : Objetos
{
    [Fact]
    public void UnEventoLlegaUnaVezACadaOyenteActivoYNoAlApagado()
    {
        var evento = ScriptableObject.CreateInstance<GameEventSO>();
        var oidos = new List<string>();
        // Each listener logs its own name on hearing, then runs its optional extra action.
        GameEventListener Oyente(string nombre, Action alOir = null)
        {
            var oyente = Nuevo<GameEventListener>(nombre);
            oyente.Event = evento;
            oyente.Response.AddListener(() => { oidos.Add(nombre); alOir?.Invoke(); });
            return oyente;
        }
        var a = Oyente("A");
        var b = Oyente("B");
        GameEventListener c = null;
        // c is declared before it is assigned so the lambda can capture it. C switches its own
        // object off while the first raise is still going, and the assertion shows B and A are
        // still heard in that raise.
        c = Oyente("C", () => c.gameObject.SetActive(false));
        // The listeners only start hearing once the root is active.
        Raiz.SetActive(true);
        // A is already registered, so this second registration must not make A hear twice; the
        // first assertion expects a single A.
        evento.RegisterListener(a);
        evento.Raise();
        Assert.Equal(new[] { "C", "B", "A" }, oidos);
        b.enabled = false;
        evento.Raise();
        b.enabled = true;
        evento.Raise();
        // Second raise: C is off and B is disabled, so only A hears. Third raise: B is enabled
        // again and is heard ahead of A.
        Assert.Equal(new[] { "C", "B", "A", "A", "B", "A" }, oidos);
    }

    [Fact]
    public void LosEventosConDatosEntreganSusValoresSoloAOyentesActivos()
    {
        // Takes every GameEvent…SO type except the plain one; the count of 11 catches a typed
        // event added or removed without its own test.
        var tipos = typeof(GameEventSO).Assembly.GetTypes().Where(t => t.Name.StartsWith("GameEvent") && t.Name.EndsWith("SO") && t != typeof(GameEventSO)).ToList();
        Assert.Equal(11, tipos.Count);
        Raiz.SetActive(true);
        foreach (var tipo in tipos)
        {
            var evento = ScriptableObject.CreateInstance(tipo);
            // Each GameEventXSO is paired by name with GameEventXListener.
            var tipoOyente = tipo.Assembly.GetType(tipo.Name.Replace("SO", "Listener"));
            var lanzar = tipo.GetMethod("Raise");
            // One sample value per parameter of Raise, chosen by type and position.
            var valores = lanzar.GetParameters().Select((p, i) => Valor(p.ParameterType, i)).ToArray();
            var oidos = new List<(string, object[])>();
            var oyentes = new[] { "uno", "dos" }.Select(nombre =>
            {
                var objeto = new GameObject(nombre);
                // The object stays inactive until Event is set, so the listener is not enabled
                // without an event.
                objeto.SetActive(false);
                objeto.transform.SetParent(Raiz.transform, false);
                var oyente = objeto.AddComponent(tipoOyente);
                tipoOyente.GetField("Event").SetValue(oyente, evento);
                Oir(tipoOyente.GetField("Response").GetValue(oyente), args => oidos.Add((nombre, args)));
                objeto.SetActive(true);
                return objeto;
            }).ToArray();
            lanzar.Invoke(evento, valores);
            // First raise: "dos", the later listener, is heard before "uno". Second raise: only
            // "uno" hears, since "dos" is inactive.
            oyentes[1].SetActive(false);
            lanzar.Invoke(evento, valores);
            Assert.Equal(tipo.Name + ": dos uno uno", tipo.Name + ": " + string.Join(" ", oidos.Select(o => o.Item1)));
            Assert.All(oidos, o => Assert.Equal(valores, o.Item2));
        }
    }

    /// <summary>
    /// The index offset keeps parameters of the same type apart: two ints become 10 and 11. Any
    /// other type falls back to a Vector3 whose z is the index.
    /// </summary>
    static object Valor(Type tipo, int i) =>
        tipo == typeof(int) ? 10 + i : tipo == typeof(byte) ? (byte)(3 + i) : tipo == typeof(bool) ? true
        : tipo == typeof(string) ? "texto" : (object)new Vector3(1, 2, i);

    /// <summary>A scene listener of any UnityEvent: the arguments it carries, boxed.</summary>
    static void Oir(object evento, Action<object[]> accion)
    {
        // The parameter type of AddListener is the UnityAction variant the event takes, so Invoke
        // on that type gives the argument list.
        var agregar = evento.GetType().GetMethod("AddListener");
        var tipo = agregar.GetParameters()[0].ParameterType;
        var ps = tipo.GetMethod("Invoke").GetParameters().Select(p => Expression.Parameter(p.ParameterType)).ToArray();
        // The body boxes every argument into an object array and hands it to accion, so any arity
        // ends up as one callback shape.
        var cuerpo = Expression.Invoke(Expression.Constant(accion), Expression.NewArrayInit(typeof(object), ps.Select(p => Expression.Convert(p, typeof(object)))));
        agregar.Invoke(evento, new object[] { Expression.Lambda(tipo, cuerpo, ps).Compile() });
    }

    [Fact]
    public void LosActivosDeValorSiguenSusReglas()
    {
        var vida = ScriptableObject.CreateInstance<SOStat>();
        (vida.maxAmount, vida.currentAmount, vida.defenseAmount) = (10, 8, 3);
        // 8 + 5 is capped at the maximum of 10, which sets maxReached.
        vida.IncreasAmount(5);
        Assert.Equal((10f, true), (vida.currentAmount, vida.maxReached));
        // Reduction is lowered by defense: 5 − 3 = 2, so 10 becomes 8. Next, 20 − 3 = 17 would go
        // below zero, so the amount stops at 0 and ceroReached is set.
        vida.ReduceAmount(5);
        Assert.Equal((8f, false), (vida.currentAmount, vida.ceroReached));
        vida.ReduceAmount(20);
        Assert.Equal((0f, true), (vida.currentAmount, vida.ceroReached));
        // DirectReduceAmount skips both defense and the zero floor: 0 − 4 = −4.
        vida.DirectReduceAmount(4);
        Assert.Equal(-4f, vida.currentAmount);

        var espera = ScriptableObject.CreateInstance<SOCooldown>();
        Poner(espera, "CooldownTime", 0.05f);
        // A frame is run before and after the wait so that Time.time moves. The stamp is the
        // current time plus the 0.05 s cooldown, and it only passes once 80 ms have gone by.
        EngineLoop.RunFrame();
        espera.SetTimeStamp();
        Assert.Equal(Time.time + 0.05f, espera.GetTimeStamp());
        Assert.False(espera.CheckTime());
        Thread.Sleep(80);
        EngineLoop.RunFrame();
        Assert.True(espera.CheckTime());

        var bandera = ScriptableObject.CreateInstance<QuestFlagSO>();
        // Activate toggles the condition: the first call makes it true, the second makes it false.
        bandera.Activate();
        Assert.True(bandera.GetCondition());
        bandera.Activate();
        Assert.False(bandera.GetCondition());
        var otra = ScriptableObject.CreateInstance<QuestFlagSO>();
        otra.SetQuestFlag(4, true);
        // The flag takes both id and condition from the other flag.
        bandera.SetQuestFlagObject(otra);
        Assert.Equal((4, true), (bandera.GetId(), bandera.GetCondition()));

        var entero = ScriptableObject.CreateInstance<SOInt>();
        // 5 + 3 − 10 + 1 − 1 − 1 = −3. For the float, 1.5 + 2 − 4 = −0.5.
        entero.SetInt(5); entero.Add(3); entero.Subtract(10); entero.IncrementInt(); entero.ReduceInt(); entero.ReduceInt();
        var real = ScriptableObject.CreateInstance<SOFloat>();
        real.SetFloat(1.5f); real.Add(2); real.Subtract(4);
        Assert.Equal((-3, -0.5f), (entero.GetInt(), real.GetFloat()));

        var sonidos = ScriptableObject.CreateInstance<SOAudioPool>();
        sonidos.Sounds = new[] { new AudioClip(), new AudioClip() };
        // Forty draws from two clips should pick both clips. Only both clips may show up, never
        // anything outside the pool.
        var elegidos = Enumerable.Range(0, 40).Select(_ => sonidos.GetRandomSound()).Distinct().ToList();
        Assert.True(elegidos.Count == 2 && elegidos.All(sonidos.Sounds.Contains));
    }
}
