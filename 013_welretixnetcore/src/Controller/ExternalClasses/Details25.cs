/*
 * Builds a fixed-shape tree of request records with a separate summary beside it. Details25 holds
 * the Chains root, a Longestchain summary and a type string. Chains has one node: its RequestEx is
 * the root record, and its Children has fifty-two named slots, each wrapping one request. Of those
 * slots only _4019 carries a further Children1 level, which has three slots. Every slot is its own
 * property and class, so a record is reached only by naming its path, and an extra entry needs a
 * new property and type.
 */
namespace welreTix.netcore.Controller.ExternalClasses
{
    /// <summary>
    /// Root object with independent reference properties. Because unset reference-type
    /// auto-properties stay null, a reader must null-check chains and longestChain separately
    /// before going deeper.
    /// </summary>
    public class Details25
    {
        /// <summary>
        /// Entry to the request tree. A nested record sits several links below here, and each link
        /// along the way can be null.
        /// </summary>
        public Chains chains { get; set; }
        /// <summary>
        /// Summary numbers kept apart from the tree. Nothing in these classes derives them from
        /// chains, so they hold only what was assigned and can disagree with the records in the
        /// tree.
        /// </summary>
        public Longestchain longestChain { get; set; }
        public string type { get; set; }
    }

    /// <summary>
    /// Holds exactly one root node under a fixed property name. A second root could only be added
    /// as another property with its own class.
    /// </summary>
    public class Chains
    {
        /// <summary>
        /// The property shares its type's name, which C# allows; inside Chains the identifier binds
        /// to the property or the type depending on how it is used.
        /// </summary>
        public _577C53A830A8F5FB76F4CE618F291F8C _577C53A830A8F5FB76F4CE618F291F8C { get; set; }
    }

    /// <summary>
    /// Root node: request holds the root's own record, and children holds the next level down.
    /// </summary>
    public class _577C53A830A8F5FB76F4CE618F291F8C
    {
        /// <summary>
        /// RequestEx has the same five members as the RequestN types declared here but is a
        /// separate class with no shared base. Moving values between them means copying member by
        /// member.
        /// </summary>
        public RequestEx request { get; set; }
        public Children children { get; set; }
    }

    /// <summary>
    /// The times are single-precision floats with about seven significant digits. Large values lose
    /// their fraction; for example, 1234567.8 is stored as 1234567.75.
    /// </summary>
    public class RequestEx
    {
        public float responseReceivedTime { get; set; }
        public float endTime { get; set; }
        public int transferSize { get; set; }
        public string url { get; set; }
        public float startTime { get; set; }
    }

    /// <summary>
    /// Fifty-two fixed slots, one property per child. An empty slot stays null, so code visiting
    /// them must check each one before reading its request.
    /// </summary>
    public class Children
    {
        /// <summary>
        /// Each slot type below is a one-property wrapper around request. The only exception is
        /// _4019, which also declares children.
        /// </summary>
        public _4057 _4057 { get; set; }
        public _4046 _4046 { get; set; }
        public _4050 _4050 { get; set; }
        public _407 _407 { get; set; }
        public _409 _409 { get; set; }
        public _4030 _4030 { get; set; }
        public _4054 _4054 { get; set; }
        public _4058 _4058 { get; set; }
        public _4037 _4037 { get; set; }
        public _4036 _4036 { get; set; }
        public _4016 _4016 { get; set; }
        public _4044 _4044 { get; set; }
        public _4032 _4032 { get; set; }
        public _4034 _4034 { get; set; }
        public _404 _404 { get; set; }
        public _4033 _4033 { get; set; }
        public _4024 _4024 { get; set; }
        public _403 _403 { get; set; }
        public _4021 _4021 { get; set; }
        public _4017 _4017 { get; set; }
        public _4013 _4013 { get; set; }
        public _405 _405 { get; set; }
        public _4055 _4055 { get; set; }
        public _4051 _4051 { get; set; }
        public _4020 _4020 { get; set; }
        public _4019 _4019 { get; set; }
        public _4018 _4018 { get; set; }
        public _4014 _4014 { get; set; }
        public _4041 _4041 { get; set; }
        public _4047 _4047 { get; set; }
        public _4052 _4052 { get; set; }
        public _4012 _4012 { get; set; }
        public _4039 _4039 { get; set; }
        public _408 _408 { get; set; }
        public _4053 _4053 { get; set; }
        public _406 _406 { get; set; }
        public _4045 _4045 { get; set; }
        public _4043 _4043 { get; set; }
        public _4011 _4011 { get; set; }
        public _4042 _4042 { get; set; }
        public _4038 _4038 { get; set; }
        public _4031 _4031 { get; set; }
        public _4015 _4015 { get; set; }
        public _4023 _4023 { get; set; }
        public _4029 _4029 { get; set; }
        public _4040 _4040 { get; set; }
        public _4010 _4010 { get; set; }
        public _4049 _4049 { get; set; }
        public _4035 _4035 { get; set; }
        public _4056 _4056 { get; set; }
        public _4048 _4048 { get; set; }
        public _402 _402 { get; set; }
    }

    /// <summary>
    /// Has no constructor or logic. It only holds one request record under a fixed slot name, and
    /// request starts as null.
    /// </summary>
    public class _4057
    {
        public Request1 request { get; set; }
    }

    /// <summary>
    /// Same five members as RequestEx in a different order. Member access is by name, so the order
    /// has no effect, but the two types stay incompatible.
    /// </summary>
    public class Request1
    {
        public string url { get; set; }
        /// <summary>
        /// Nothing here checks that endTime is not before startTime, or that responseReceivedTime
        /// lies between them. Any float value is accepted.
        /// </summary>
        public float endTime { get; set; }
        public int transferSize { get; set; }
        public float responseReceivedTime { get; set; }
        public float startTime { get; set; }
    }

    /// <summary>
    /// Reading this record needs the full path
    /// details.chains._577C53A830A8F5FB76F4CE618F291F8C.children._4046.request. A null link
    /// anywhere along it throws NullReferenceException.
    /// </summary>
    public class _4046
    {
        public Request2 request { get; set; }
    }

    public class Request2
    {
        /// <summary>
        /// A float left unset reads as 0, so a real start or end of 0 cannot be told apart from one
        /// that was never filled in.
        /// </summary>
        public float endTime { get; set; }
        public float startTime { get; set; }
        public int transferSize { get; set; }
        public float responseReceivedTime { get; set; }
        public string url { get; set; }
    }

    public class _4050
    {
        public Request3 request { get; set; }
    }

    /// <summary>
    /// Assigning a new record here replaces the reference and drops the old one. A slot never holds
    /// more than one record at a time.
    /// </summary>
    public class _407
    {
        public Request4 request { get; set; }
    }

    public class _409
    {
        public Request5 request { get; set; }
    }

    /// <summary>
    /// transferSize is an int, so adding several of them can overflow. For example, 1,500,000,000 +
    /// 1,500,000,000 wraps to -1,294,967,296 in unchecked arithmetic.
    /// </summary>
    public class Request5
    {
        public float responseReceivedTime { get; set; }
        public int transferSize { get; set; }
        public string url { get; set; }
        public float endTime { get; set; }
        public float startTime { get; set; }
    }

    public class _4030
    {
        public Request6 request { get; set; }
    }

    public class _4054
    {
        public Request7 request { get; set; }
    }

    /// <summary>
    /// url is a string reference, so it can be null as well as empty. Code that builds text or
    /// lookups from it must handle both.
    /// </summary>
    public class Request7
    {
        public float responseReceivedTime { get; set; }
        public string url { get; set; }
        public float startTime { get; set; }
        public float endTime { get; set; }
        public int transferSize { get; set; }
    }

    public class _4058
    {
        public Request8 request { get; set; }
    }

    /// <summary>
    /// Subtracting startTime from endTime gives a span; with 0.25 and 1.75 the result is 1.5. If
    /// endTime was never set it reads 0, and the span comes out as -0.25.
    /// </summary>
    public class Request8
    {
        public float startTime { get; set; }
        public float responseReceivedTime { get; set; }
        public int transferSize { get; set; }
        public float endTime { get; set; }
        public string url { get; set; }
    }

    public class _4037
    {
        public Request9 request { get; set; }
    }

    /// <summary>
    /// Float differences are inexact: 0.8f - 0.5f is not exactly 0.3f. Compare such results with a
    /// tolerance rather than ==.
    /// </summary>
    public class Request9
    {
        public float responseReceivedTime { get; set; }
        public float endTime { get; set; }
        public string url { get; set; }
        public float startTime { get; set; }
        public int transferSize { get; set; }
    }

    public class _4036
    {
        public Request10 request { get; set; }
    }

    /// <summary>
    /// Equals is not overridden, so two instances with identical values compare unequal. Value
    /// comparison has to check the five members one by one.
    /// </summary>
    public class Request10
    {
        public string url { get; set; }
        public float responseReceivedTime { get; set; }
        public int transferSize { get; set; }
        public float startTime { get; set; }
        public float endTime { get; set; }
    }

    public class _4016
    {
        public Request11 request { get; set; }
    }

    public class Request11
    {
        public float endTime { get; set; }
        public string url { get; set; }
        public float responseReceivedTime { get; set; }
        public int transferSize { get; set; }
        public float startTime { get; set; }
    }

    /// <summary>
    /// A single request property, not a list, so two records cannot be kept side by side in this
    /// slot.
    /// </summary>
    public class _4044
    {
        public Request12 request { get; set; }
    }

    public class _4032
    {
        public Request13 request { get; set; }
    }

    public class Request13
    {
        public float startTime { get; set; }
        public string url { get; set; }
        public float responseReceivedTime { get; set; }
        public int transferSize { get; set; }
        public float endTime { get; set; }
    }

    public class _4034
    {
        public Request14 request { get; set; }
    }

    /// <summary>
    /// ToString is not overridden, so logging an instance prints only its type name. Log the
    /// members one by one instead.
    /// </summary>
    public class Request14
    {
        public int transferSize { get; set; }
        public float responseReceivedTime { get; set; }
        public float endTime { get; set; }
        public string url { get; set; }
        public float startTime { get; set; }
    }

    public class _404
    {
        public Request15 request { get; set; }
    }

    public class Request15
    {
        public string url { get; set; }
        public float responseReceivedTime { get; set; }
        public int transferSize { get; set; }
        public float startTime { get; set; }
        public float endTime { get; set; }
    }

    public class _4033
    {
        public Request16 request { get; set; }
    }

    /// <summary>
    /// Assigning one record object to two slots shares that instance, so a change made through one
    /// slot shows through the other.
    /// </summary>
    public class _4024
    {
        public Request17 request { get; set; }
    }

    public class Request17
    {
        public float startTime { get; set; }
        public float responseReceivedTime { get; set; }
        public float endTime { get; set; }
        public int transferSize { get; set; }
        public string url { get; set; }
    }

    public class _403
    {
        public Request18 request { get; set; }
    }

    public class Request18
    {
        public float startTime { get; set; }
        public string url { get; set; }
        public float responseReceivedTime { get; set; }
        public int transferSize { get; set; }
        public float endTime { get; set; }
    }

    public class _4021
    {
        public Request19 request { get; set; }
    }

    public class Request19
    {
        public float responseReceivedTime { get; set; }
        public int transferSize { get; set; }
        public string url { get; set; }
        public float endTime { get; set; }
        public float startTime { get; set; }
    }

    public class _4017
    {
        public Request20 request { get; set; }
    }

    public class Request20
    {
        public float startTime { get; set; }
        public float responseReceivedTime { get; set; }
        public float endTime { get; set; }
        public int transferSize { get; set; }
        public string url { get; set; }
    }

    public class _4013
    {
        public Request21 request { get; set; }
    }

    public class _405
    {
        public Request22 request { get; set; }
    }

    public class Request22
    {
        public float startTime { get; set; }
        public string url { get; set; }
        public int transferSize { get; set; }
        public float endTime { get; set; }
        public float responseReceivedTime { get; set; }
    }

    public class _4055
    {
        public Request23 request { get; set; }
    }

    public class Request23
    {
        public float endTime { get; set; }
        public float responseReceivedTime { get; set; }
        public float startTime { get; set; }
        public int transferSize { get; set; }
        public string url { get; set; }
    }

    public class _4051
    {
        public Request24 request { get; set; }
    }

    public class _4020
    {
        public Request25 request { get; set; }
    }

    /// <summary>
    /// The only slot in Children that has both its own request and a nested children level. That
    /// makes it the deepest branch in these types.
    /// </summary>
    public class _4019
    {
        /// <summary>
        /// Only this wrapper declares children, so code that walks nested entries cannot treat the
        /// other fifty-one slots the same way.
        /// </summary>
        public Children1 children { get; set; }
        /// <summary>
        /// The node's own record sits beside its nested level, so its times are stored apart from
        /// the three records in Children1.
        /// </summary>
        public Request29 request { get; set; }
    }

    /// <summary>
    /// Three fixed nested slots. As in Children, each is its own property and class, and any unset
    /// one stays null.
    /// </summary>
    public class Children1
    {
        /// <summary>
        /// Reached by the path
        /// details.chains._577C53A830A8F5FB76F4CE618F291F8C.children._4019.children._40212.request.url.
        /// Each step in that path can be null.
        /// </summary>
        public _40212 _40212 { get; set; }
        public _40226 _40226 { get; set; }
        public _40107 _40107 { get; set; }
    }

    public class _40212
    {
        public Request26 request { get; set; }
    }

    public class Request26
    {
        public float responseReceivedTime { get; set; }
        public int transferSize { get; set; }
        public string url { get; set; }
        public float endTime { get; set; }
        public float startTime { get; set; }
    }

    public class _40226
    {
        public Request27 request { get; set; }
    }

    public class Request27
    {
        public float responseReceivedTime { get; set; }
        public float endTime { get; set; }
        public float startTime { get; set; }
        public int transferSize { get; set; }
        public string url { get; set; }
    }

    public class _40107
    {
        public Request28 request { get; set; }
    }

    public class Request28
    {
        public int transferSize { get; set; }
        public float startTime { get; set; }
        public string url { get; set; }
        public float endTime { get; set; }
        public float responseReceivedTime { get; set; }
    }

    /// <summary>
    /// Belongs to the _4019 node itself, not to any of its three nested slots, even though it has
    /// the same five members.
    /// </summary>
    public class Request29
    {
        public float responseReceivedTime { get; set; }
        public string url { get; set; }
        public float startTime { get; set; }
        public float endTime { get; set; }
        public int transferSize { get; set; }
    }

    public class _4018
    {
        public Request30 request { get; set; }
    }

    public class _4014
    {
        public Request31 request { get; set; }
    }

    public class Request31
    {
        public float endTime { get; set; }
        public float startTime { get; set; }
        public int transferSize { get; set; }
        public float responseReceivedTime { get; set; }
        public string url { get; set; }
    }

    public class _4041
    {
        public Request32 request { get; set; }
    }

    public class Request32
    {
        public string url { get; set; }
        public int transferSize { get; set; }
        public float startTime { get; set; }
        public float responseReceivedTime { get; set; }
        public float endTime { get; set; }
    }

    public class _4047
    {
        public Request33 request { get; set; }
    }

    public class Request33
    {
        public float endTime { get; set; }
        public string url { get; set; }
        public float startTime { get; set; }
        public float responseReceivedTime { get; set; }
        public int transferSize { get; set; }
    }

    public class _4052
    {
        public Request34 request { get; set; }
    }

    public class _4012
    {
        public Request35 request { get; set; }
    }

    /// <summary>
    /// Same members as the other records declared here, but a distinct type, so a helper that takes
    /// Request35 cannot accept Request36 without copying.
    /// </summary>
    public class Request35
    {
        public string url { get; set; }
        public float responseReceivedTime { get; set; }
        public float startTime { get; set; }
        public int transferSize { get; set; }
        public float endTime { get; set; }
    }

    public class _4039
    {
        public Request36 request { get; set; }
    }

    public class Request36
    {
        public float responseReceivedTime { get; set; }
        public string url { get; set; }
        public int transferSize { get; set; }
        public float endTime { get; set; }
        public float startTime { get; set; }
    }

    public class _408
    {
        public Request37 request { get; set; }
    }

    public class Request37
    {
        public string url { get; set; }
        public float endTime { get; set; }
        public float startTime { get; set; }
        public int transferSize { get; set; }
        public float responseReceivedTime { get; set; }
    }

    public class _4053
    {
        public Request38 request { get; set; }
    }

    public class _406
    {
        public Request39 request { get; set; }
    }

    public class Request39
    {
        public float responseReceivedTime { get; set; }
        public string url { get; set; }
        public int transferSize { get; set; }
        public float startTime { get; set; }
        public float endTime { get; set; }
    }

    public class _4045
    {
        public Request40 request { get; set; }
    }

    public class Request40
    {
        public float endTime { get; set; }
        public float startTime { get; set; }
        public float responseReceivedTime { get; set; }
        public int transferSize { get; set; }
        public string url { get; set; }
    }

    public class _4043
    {
        public Request41 request { get; set; }
    }

    public class Request41
    {
        public float endTime { get; set; }
        public int transferSize { get; set; }
        public string url { get; set; }
        public float responseReceivedTime { get; set; }
        public float startTime { get; set; }
    }

    public class _4011
    {
        public Request42 request { get; set; }
    }

    public class Request42
    {
        public float endTime { get; set; }
        public int transferSize { get; set; }
        public float responseReceivedTime { get; set; }
        public string url { get; set; }
        public float startTime { get; set; }
    }

    public class _4042
    {
        public Request43 request { get; set; }
    }

    public class Request43
    {
        public float endTime { get; set; }
        public float responseReceivedTime { get; set; }
        public int transferSize { get; set; }
        public string url { get; set; }
        public float startTime { get; set; }
    }

    public class _4038
    {
        public Request44 request { get; set; }
    }

    public class Request44
    {
        public float responseReceivedTime { get; set; }
        public float startTime { get; set; }
        public float endTime { get; set; }
        public int transferSize { get; set; }
        public string url { get; set; }
    }

    public class _4031
    {
        public Request45 request { get; set; }
    }

    public class Request45
    {
        public string url { get; set; }
        public float responseReceivedTime { get; set; }
        public float startTime { get; set; }
        public int transferSize { get; set; }
        public float endTime { get; set; }
    }

    public class _4015
    {
        public Request46 request { get; set; }
    }

    public class _4023
    {
        public Request47 request { get; set; }
    }

    public class Request47
    {
        public float endTime { get; set; }
        public int transferSize { get; set; }
        public string url { get; set; }
        public float startTime { get; set; }
        public float responseReceivedTime { get; set; }
    }

    public class _4029
    {
        public Request48 request { get; set; }
    }

    public class Request48
    {
        public float endTime { get; set; }
        public float responseReceivedTime { get; set; }
        public string url { get; set; }
        public int transferSize { get; set; }
        public float startTime { get; set; }
    }

    public class _4040
    {
        public Request49 request { get; set; }
    }

    public class Request49
    {
        public float endTime { get; set; }
        public string url { get; set; }
        public float responseReceivedTime { get; set; }
        public int transferSize { get; set; }
        public float startTime { get; set; }
    }

    public class _4010
    {
        public Request50 request { get; set; }
    }

    /// <summary>
    /// With no constructor, a new instance starts with url null and every number at 0 until a
    /// caller assigns values.
    /// </summary>
    public class Request50
    {
        public float startTime { get; set; }
        public float responseReceivedTime { get; set; }
        public int transferSize { get; set; }
        public float endTime { get; set; }
        public string url { get; set; }
    }

    public class _4049
    {
        public Request51 request { get; set; }
    }

    public class Request51
    {
        public float endTime { get; set; }
        public float responseReceivedTime { get; set; }
        public int transferSize { get; set; }
        public float startTime { get; set; }
        public string url { get; set; }
    }

    public class _4035
    {
        public Request52 request { get; set; }
    }

    public class Request52
    {
        public float responseReceivedTime { get; set; }
        public float startTime { get; set; }
        public int transferSize { get; set; }
        public string url { get; set; }
        public float endTime { get; set; }
    }

    public class _4056
    {
        public Request53 request { get; set; }
    }

    public class Request53
    {
        public float endTime { get; set; }
        public string url { get; set; }
        public float responseReceivedTime { get; set; }
        public float startTime { get; set; }
        public int transferSize { get; set; }
    }

    public class _4048
    {
        public Request54 request { get; set; }
    }

    public class Request54
    {
        public float responseReceivedTime { get; set; }
        public int transferSize { get; set; }
        public string url { get; set; }
        public float startTime { get; set; }
        public float endTime { get; set; }
    }

    /// <summary>
    /// Last slot declared in Children; declaration order has no effect on how a slot is reached,
    /// since access goes by property name.
    /// </summary>
    public class _402
    {
        public Request55 request { get; set; }
    }

    public class Request55
    {
        public string url { get; set; }
        public float responseReceivedTime { get; set; }
        public float startTime { get; set; }
        public float endTime { get; set; }
        public int transferSize { get; set; }
    }

    /// <summary>
    /// Summary record with no link to the tree. Its values are whatever was assigned and are never
    /// recomputed from chains.
    /// </summary>
    public class Longestchain
    {
        /// <summary>
        /// length is a plain int with no checks, so zero and negative values are both accepted.
        /// </summary>
        public int length { get; set; }
        /// <summary>
        /// As a float, duration keeps about seven significant digits; a duration of 2000000.3 is
        /// stored as 2000000.25.
        /// </summary>
        public float duration { get; set; }
        /// <summary>
        /// Same int range as the per-record transferSize, so a total above 2,147,483,647 cannot be
        /// held.
        /// </summary>
        public int transferSize { get; set; }
    }

}
