namespace welreTix.netcore.Controller.ExternalClasses
{
    // Report classes the audit reply classes name but had no declaration; each is written in the
    // shape of its numbered neighbours.

    /// <summary>
    /// The performance category of the reply: its id, title and score.
    /// </summary>
    public class Performance
    {
        public string id { get; set; }
        public string title { get; set; }
        public float score { get; set; }
    }

    public class A11yNamesLabels
    {
        public string title { get; set; }
        public string description { get; set; }
    }

    public class Metrics1
    {
        public string title { get; set; }
    }

    public class LoadOpportunities
    {
        public string title { get; set; }
        public string description { get; set; }
    }

    public class SeoMobile
    {
        public string title { get; set; }
        public string description { get; set; }
    }

    public class BestPracticesBrowserCompat
    {
        public string title { get; set; }
    }

    public class Heading8
    {
        public string itemType { get; set; }
        public string text { get; set; }
        public string key { get; set; }
    }

    public class Heading14
    {
        public string key { get; set; }
        public string valueType { get; set; }
        public string label { get; set; }
    }

    public class Heading18
    {
        public string key { get; set; }
        public string itemType { get; set; }
        public string text { get; set; }
        public string displayUnit { get; set; }
        public float granularity { get; set; }
    }

    /// <summary>
    /// One third party's row: its entity, its time on the main thread, the time it blocked and
    /// the bytes it moved, with its own requests as sub-items (Heading16's subItemsHeading).
    /// </summary>
    public class Item19
    {
        public Entity entity { get; set; }
        public float mainThreadTime { get; set; }
        public int blockingTime { get; set; }
        public int transferSize { get; set; }
        public Subitems1 subItems { get; set; }
    }

    public class Node10
    {
        public string type { get; set; }
        public string lhId { get; set; }
        public string path { get; set; }
        public string selector { get; set; }
        public Boundingrect9 boundingRect { get; set; }
        public string snippet { get; set; }
        public string nodeLabel { get; set; }
    }

    public class Request3
    {
        public string url { get; set; }
        public float startTime { get; set; }
        public float responseReceivedTime { get; set; }
        public float endTime { get; set; }
        public int transferSize { get; set; }
    }

    public class Request4
    {
        public string url { get; set; }
        public float startTime { get; set; }
        public float responseReceivedTime { get; set; }
        public float endTime { get; set; }
        public int transferSize { get; set; }
    }

    public class Request6
    {
        public string url { get; set; }
        public float startTime { get; set; }
        public float responseReceivedTime { get; set; }
        public float endTime { get; set; }
        public int transferSize { get; set; }
    }

    public class Request12
    {
        public string url { get; set; }
        public float startTime { get; set; }
        public float responseReceivedTime { get; set; }
        public float endTime { get; set; }
        public int transferSize { get; set; }
    }

    public class Request16
    {
        public string url { get; set; }
        public float startTime { get; set; }
        public float responseReceivedTime { get; set; }
        public float endTime { get; set; }
        public int transferSize { get; set; }
    }

    public class Request21
    {
        public string url { get; set; }
        public float startTime { get; set; }
        public float responseReceivedTime { get; set; }
        public float endTime { get; set; }
        public int transferSize { get; set; }
    }

    public class Request24
    {
        public string url { get; set; }
        public float startTime { get; set; }
        public float responseReceivedTime { get; set; }
        public float endTime { get; set; }
        public int transferSize { get; set; }
    }

    public class Request25
    {
        public string url { get; set; }
        public float startTime { get; set; }
        public float responseReceivedTime { get; set; }
        public float endTime { get; set; }
        public int transferSize { get; set; }
    }

    public class Request30
    {
        public string url { get; set; }
        public float startTime { get; set; }
        public float responseReceivedTime { get; set; }
        public float endTime { get; set; }
        public int transferSize { get; set; }
    }

    public class Request34
    {
        public string url { get; set; }
        public float startTime { get; set; }
        public float responseReceivedTime { get; set; }
        public float endTime { get; set; }
        public int transferSize { get; set; }
    }

    public class Request38
    {
        public string url { get; set; }
        public float startTime { get; set; }
        public float responseReceivedTime { get; set; }
        public float endTime { get; set; }
        public int transferSize { get; set; }
    }

    public class Request46
    {
        public string url { get; set; }
        public float startTime { get; set; }
        public float responseReceivedTime { get; set; }
        public float endTime { get; set; }
        public int transferSize { get; set; }
    }
}
