namespace welreTix.netcore.Controller.ExternalClasses
{
    // Element boxes of the audit reply that the node classes (Nodes, Node4-Node10) name; each has the
    // six int edge and size fields of its neighbours (_611LINK, Boundingrect6).

    public class Boundingrect3
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class Boundingrect4
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class Boundingrect5
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class Boundingrect7
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class Boundingrect8
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class Boundingrect9
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class Page0IMG
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class Page2IMG
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class Page3IMG
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class Page4IMG
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class Page5IMG
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class Page6IMG
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class Page7IMG
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class Page8IMG
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class Page9IMG
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class Page10IMG
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class Page11IMG
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class Page12IMG
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class Page13IMG
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class Page14SECTION
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class Page15DIV
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class Page16DIV
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class Page17DIV
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class Page18DIV
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class Page19DIV
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class Page20DIV
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class Page21DIV
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class Page22DIV
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class Page23DIV
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class Page24DIV
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class Page25DIV
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class Page26DIV
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class Page27DIV
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class Page28DIV
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class Page29DIV
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class Page30DIV
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class Page31DIV
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class Page32DIV
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class Page33DIV
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class Page35DIV
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class Page36DIV
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class Page37DIV
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class Page38DIV
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class _60LINK
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class _61LINK
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class _62LINK
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class _63LINK
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class _64LINK
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class _65LINK
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class _66LINK
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class _67LINK
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class _68LINK
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class _69LINK
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class _610LINK
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class _612LINK
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class _613LINK
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class _614LINK
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class _615LINK
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class _616LINK
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class _618LINK
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class _619LINK
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class _620LINK
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class _621LINK
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class _622LINK
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class _623LINK
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class _624LINK
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class _625LINK
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class _626LINK
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class _627LINK
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class _628LINK
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class _629LINK
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class _630LINK
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class _631LINK
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class _632LINK
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class _633LINK
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class _634LINK
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class _635LINK
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class _636LINK
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class _637LINK
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class _638LINK
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class _640LINK
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class _641LINK
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class _642META
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class _643META
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class _644META
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class _645META
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class _646META
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class _647SCRIPT
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class _648SCRIPT
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class _649SCRIPT
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class _650SCRIPT
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class _651SCRIPT
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class _652SCRIPT
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class _653SCRIPT
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class _654SCRIPT
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class _655SCRIPT
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class _657SCRIPT
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class _658SCRIPT
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class _659SCRIPT
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class _660SCRIPT
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class _661SCRIPT
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class _662SCRIPT
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class _663SCRIPT
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class _664SCRIPT
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class _665SCRIPT
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class _667SCRIPT
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class _668SCRIPT
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class _669SCRIPT
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class _670SCRIPT
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class _671SCRIPT
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class _672SCRIPT
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class _673SCRIPT
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class _674SCRIPT
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class _675SCRIPT
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class _676SCRIPT
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class _677SCRIPT
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class _678SCRIPT
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class _679SCRIPT
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class _680SCRIPT
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class _681SCRIPT
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class _682SCRIPT
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class _683SCRIPT
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class _684SCRIPT
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class _685SCRIPT
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class _686SCRIPT
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class _687SCRIPT
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class _689SCRIPT
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class _691SCRIPT
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class _692Path
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class _693BODY
    {
        public int top { get; set; }
        public int bottom { get; set; }
        public int left { get; set; }
        public int right { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }
}
