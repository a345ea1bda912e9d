/*
 * Declares plain data containers that only have public get/set auto-properties and no behaviour.
 * The Details classes hold a type string plus arrays of headings and items, or a nodes record and
 * a screenshot. Items may point to a node, and nodes point to a bounding-rectangle object. Nothing
 * here validates values or links them to each other. A property left unset keeps its default,
 * which is null for strings, arrays and objects and zero for numbers.
 */
namespace welreTix.netcore.Controller.ExternalClasses
{
    /// <summary>
    /// Groups a type string with item and heading arrays. The arrays stay null until assigned, so a
    /// reader must check for null before taking a length or indexing.
    /// </summary>
    public class Details14
    {
        public string type { get; set; }
        /// <summary>
        /// Item7 pairs a node with a float score, so each entry links one node to one number.
        /// </summary>
        public Item7[] items { get; set; }
        public Heading6[] headings { get; set; }
    }

    /// <summary>
    /// A single item joins a node reference and a score. Either can be absent: the node as null and
    /// the score as 0.
    /// </summary>
    public class Item7
    {
        public Node4 node { get; set; }
        public float score { get; set; }
    }

    /// <summary>
    /// Describes one node with a type, a bounding rectangle and several string fields. None of the
    /// strings are parsed or checked here.
    /// </summary>
    public class Node4
    {
        public string type { get; set; }
        public Boundingrect3 boundingRect { get; set; }
        public string nodeLabel { get; set; }
        public string selector { get; set; }
        public string path { get; set; }
        /// <summary>
        /// lhId is stored as given; nothing here requires it to be unique across nodes.
        /// </summary>
        public string lhId { get; set; }
        public string snippet { get; set; }
    }

    /// <summary>
    /// Heading6 carries granularity as float, unlike Heading7, which uses int. The two heading
    /// shapes are therefore not interchangeable.
    /// </summary>
    public class Heading6
    {
        public string itemType { get; set; }
        public string text { get; set; }
        public string key { get; set; }
        /// <summary>
        /// Stored as float, so a fractional value such as 0.5 is kept here but would not fit
        /// Heading7.granularity.
        /// </summary>
        public float granularity { get; set; }
    }

    /// <summary>
    /// Same three parts as Details14, but items are Item8 timing entries and headings are Heading7.
    /// </summary>
    public class Details15
    {
        public Heading7[] headings { get; set; }
        public string type { get; set; }
        public Item8[] items { get; set; }
    }

    /// <summary>
    /// Same fields as Heading6 except that granularity is an int, so fractional values cannot be
    /// held.
    /// </summary>
    public class Heading7
    {
        public string text { get; set; }
        public string key { get; set; }
        public int granularity { get; set; }
        public string itemType { get; set; }
    }

    /// <summary>
    /// A timing entry with only two floats. The end time is not stored; a reader would add
    /// startTime and duration, for example 120.5 plus 30 gives 150.5.
    /// </summary>
    public class Item8
    {
        public float startTime { get; set; }
        public float duration { get; set; }
    }

    /// <summary>
    /// Adds an overall integer total to the heading and item arrays. No code here sums the per-item
    /// values to fill it, so the total and items can disagree.
    /// </summary>
    public class Details17
    {
        public Heading8[] headings { get; set; }
        /// <summary>
        /// Declared as int, so only whole numbers fit here.
        /// </summary>
        public int overallSavingsMs { get; set; }
        public string type { get; set; }
        public Item9[] items { get; set; }
    }

    /// <summary>
    /// Item9 stores wastedMs as int, while Item10 stores it as float. The same key carries
    /// different numeric types in the two shapes.
    /// </summary>
    public class Item9
    {
        public Node5 node { get; set; }
        public string url { get; set; }
        /// <summary>
        /// Whole-number value; compare Item10.wastedMs, which is float.
        /// </summary>
        public int wastedMs { get; set; }
    }

    /// <summary>
    /// Same seven node fields as Node4, listed in a different order, with a Boundingrect4 instead
    /// of a Boundingrect3. Property order does not affect how the class is used from C#.
    /// </summary>
    public class Node5
    {
        public string lhId { get; set; }
        public Boundingrect4 boundingRect { get; set; }
        public string path { get; set; }
        public string type { get; set; }
        public string snippet { get; set; }
        public string nodeLabel { get; set; }
        public string selector { get; set; }
    }

    /// <summary>
    /// Like Item9 but with no node, so only a url and a float value are kept.
    /// </summary>
    public class Item10
    {
        public float wastedMs { get; set; }
        public string url { get; set; }
    }

    /// <summary>
    /// A heading with no granularity field at all, unlike Heading6 and Heading7.
    /// </summary>
    public class Heading9
    {
        public string itemType { get; set; }
        public string text { get; set; }
        public string key { get; set; }
    }

    /// <summary>
    /// Holds a Nodes record and a Screenshot instead of heading and item arrays.
    /// </summary>
    public class Details19
    {
        public string type { get; set; }
        public Nodes nodes { get; set; }
        public Screenshot screenshot { get; set; }
    }

    /// <summary>
    /// One property per named element, each typed by its own class. A new element therefore needs
    /// both a new property here and a new class. Lookup is by property name only; there is no
    /// collection to iterate.
    /// </summary>
    public class Nodes
    {
        /// <summary>
        /// Property names begin with an underscore or with "page" and match their type names except
        /// for casing, so renaming a type or a property breaks that pairing.
        /// </summary>
        public _660SCRIPT _660SCRIPT { get; set; }
        public _613LINK _613LINK { get; set; }
        public Page20DIV page20DIV { get; set; }
        public _659SCRIPT _659SCRIPT { get; set; }
        public Page2IMG page2IMG { get; set; }
        public _683SCRIPT _683SCRIPT { get; set; }
        public Page35DIV page35DIV { get; set; }
        public Page34DIV page34DIV { get; set; }
        public _671SCRIPT _671SCRIPT { get; set; }
        public _682SCRIPT _682SCRIPT { get; set; }
        public _651SCRIPT _651SCRIPT { get; set; }
        public _634LINK _634LINK { get; set; }
        public Page1IMG page1IMG { get; set; }
        public Page9IMG page9IMG { get; set; }
        public _656SCRIPT _656SCRIPT { get; set; }
        public Page4IMG page4IMG { get; set; }
        public Page14SECTION page14SECTION { get; set; }
        public _661SCRIPT _661SCRIPT { get; set; }
        public _68LINK _68LINK { get; set; }
        public _641LINK _641LINK { get; set; }
        public _620LINK _620LINK { get; set; }
        /// <summary>
        /// Unlike most neighbours, the type name _692Path and the property name _692path differ in
        /// case.
        /// </summary>
        public _692Path _692path { get; set; }
        public Page25DIV page25DIV { get; set; }
        public _672SCRIPT _672SCRIPT { get; set; }
        public _681SCRIPT _681SCRIPT { get; set; }
        public _644META _644META { get; set; }
        public Page26DIV page26DIV { get; set; }
        public _658SCRIPT _658SCRIPT { get; set; }
        public _664SCRIPT _664SCRIPT { get; set; }
        public _680SCRIPT _680SCRIPT { get; set; }
        public _69LINK _69LINK { get; set; }
        public Page30DIV page30DIV { get; set; }
        public Page27DIV page27DIV { get; set; }
        public _610LINK _610LINK { get; set; }
        public Page33DIV page33DIV { get; set; }
        public Page13IMG page13IMG { get; set; }
        public _690SCRIPT _690SCRIPT { get; set; }
        public _639LINK _639LINK { get; set; }
        public _665SCRIPT _665SCRIPT { get; set; }
        public Page19DIV page19DIV { get; set; }
        public _621LINK _621LINK { get; set; }
        public _617LINK _617LINK { get; set; }
        public _673SCRIPT _673SCRIPT { get; set; }
        public _667SCRIPT _667SCRIPT { get; set; }
        public _629LINK _629LINK { get; set; }
        public Page22DIV page22DIV { get; set; }
        public Page17DIV page17DIV { get; set; }
        public _631LINK _631LINK { get; set; }
        public _685SCRIPT _685SCRIPT { get; set; }
        public _693BODY _693BODY { get; set; }
        public _624LINK _624LINK { get; set; }
        public _643META _643META { get; set; }
        public _65LINK _65LINK { get; set; }
        public _674SCRIPT _674SCRIPT { get; set; }
        public _626LINK _626LINK { get; set; }
        public _650SCRIPT _650SCRIPT { get; set; }
        public _679SCRIPT _679SCRIPT { get; set; }
        public Page32DIV page32DIV { get; set; }
        public _638LINK _638LINK { get; set; }
        public _648SCRIPT _648SCRIPT { get; set; }
        public _668SCRIPT _668SCRIPT { get; set; }
        public Page15DIV page15DIV { get; set; }
        public _63LINK _63LINK { get; set; }
        public _652SCRIPT _652SCRIPT { get; set; }
        public _635LINK _635LINK { get; set; }
        public _627LINK _627LINK { get; set; }
        public Page38DIV page38DIV { get; set; }
        public _642META _642META { get; set; }
        public _646META _646META { get; set; }
        public _669SCRIPT _669SCRIPT { get; set; }
        public _633LINK _633LINK { get; set; }
        public _666SCRIPT _666SCRIPT { get; set; }
        public _64LINK _64LINK { get; set; }
        public Page12IMG page12IMG { get; set; }
        public _653SCRIPT _653SCRIPT { get; set; }
        public _645META _645META { get; set; }
        public Page31DIV page31DIV { get; set; }
        public Page8IMG page8IMG { get; set; }
        public Page6IMG page6IMG { get; set; }
        public Page23DIV page23DIV { get; set; }
        public _686SCRIPT _686SCRIPT { get; set; }
        public _684SCRIPT _684SCRIPT { get; set; }
        public _60LINK _60LINK { get; set; }
        public _612LINK _612LINK { get; set; }
        public _662SCRIPT _662SCRIPT { get; set; }
        public Page3IMG page3IMG { get; set; }
        public _675SCRIPT _675SCRIPT { get; set; }
        public _622LINK _622LINK { get; set; }
        public _691SCRIPT _691SCRIPT { get; set; }
        public _687SCRIPT _687SCRIPT { get; set; }
        public _663SCRIPT _663SCRIPT { get; set; }
        public Page28DIV page28DIV { get; set; }
        public _615LINK _615LINK { get; set; }
        public _670SCRIPT _670SCRIPT { get; set; }
        public Page21DIV page21DIV { get; set; }
        public _616LINK _616LINK { get; set; }
        public _618LINK _618LINK { get; set; }
        public _623LINK _623LINK { get; set; }
        public Page29DIV page29DIV { get; set; }
        public _62LINK _62LINK { get; set; }
        public Page5IMG page5IMG { get; set; }
        public Page16DIV page16DIV { get; set; }
        public _637LINK _637LINK { get; set; }
        public _619LINK _619LINK { get; set; }
        public _649SCRIPT _649SCRIPT { get; set; }
        public Page11IMG page11IMG { get; set; }
        public _632LINK _632LINK { get; set; }
        public _688SCRIPT _688SCRIPT { get; set; }
        public Page18DIV page18DIV { get; set; }
        public _611LINK _611LINK { get; set; }
        public _655SCRIPT _655SCRIPT { get; set; }
        public _614LINK _614LINK { get; set; }
        public Page0IMG page0IMG { get; set; }
        public Page36DIV page36DIV { get; set; }
        public Page37DIV page37DIV { get; set; }
        public _676SCRIPT _676SCRIPT { get; set; }
        public _657SCRIPT _657SCRIPT { get; set; }
        public _647SCRIPT _647SCRIPT { get; set; }
        public _61LINK _61LINK { get; set; }
        public Page24DIV page24DIV { get; set; }
        public _677SCRIPT _677SCRIPT { get; set; }
        public Page7IMG page7IMG { get; set; }
        public _67LINK _67LINK { get; set; }
        public _654SCRIPT _654SCRIPT { get; set; }
        public _678SCRIPT _678SCRIPT { get; set; }
        public _628LINK _628LINK { get; set; }
        public _636LINK _636LINK { get; set; }
        public _625LINK _625LINK { get; set; }
        public _630LINK _630LINK { get; set; }
        public Page10IMG page10IMG { get; set; }
        public _66LINK _66LINK { get; set; }
        public _640LINK _640LINK { get; set; }
        public _689SCRIPT _689SCRIPT { get; set; }
    }

    /// <summary>
    /// One of the six rectangle classes shown here. Each has the same six int properties, declared
    /// in a different order.
    /// </summary>
    public class Page34DIV
    {
        public int bottom { get; set; }
        public int right { get; set; }
        public int top { get; set; }
        public int height { get; set; }
        public int width { get; set; }
        public int left { get; set; }
    }

    /// <summary>
    /// Same six integer values as Page34DIV. Nothing checks that bottom is at least top.
    /// </summary>
    public class Page1IMG
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int right { get; set; }
        public int height { get; set; }
        public int width { get; set; }
        public int left { get; set; }
    }


    /// <summary>
    /// Width and height are stored separately from left, right, top and bottom. Nothing recomputes
    /// one from the others, so right minus left may differ from width.
    /// </summary>
    public class _656SCRIPT
    {
        public int width { get; set; }
        public int right { get; set; }
        public int left { get; set; }
        public int bottom { get; set; }
        public int height { get; set; }
        public int top { get; set; }
    }

    /// <summary>
    /// Same six-int shape as the other rectangle classes; unset values read as 0.
    /// </summary>
    public class _690SCRIPT
    {
        public int width { get; set; }
        public int top { get; set; }
        public int right { get; set; }
        public int height { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
    }

    /// <summary>
    /// Identical six-field rectangle shape; only the declaration order differs.
    /// </summary>
    public class _639LINK
    {
        public int bottom { get; set; }
        public int top { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int left { get; set; }
        public int height { get; set; }
    }

    /// <summary>
    /// Last rectangle class shown, with the same six int fields. Fractional coordinates cannot be
    /// held.
    /// </summary>
    public class _617LINK
    {
        public int bottom { get; set; }
        public int right { get; set; }
        public int top { get; set; }
        public int height { get; set; }
        public int width { get; set; }
        public int left { get; set; }
    }
}
