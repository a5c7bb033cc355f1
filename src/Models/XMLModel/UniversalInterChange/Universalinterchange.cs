namespace Library.Models.XMLModel.UniversalInterChange.UniversalTransaction
{
    /// <summary>
    /// The part of a Universal Interchange message that XMLHelper reads, bound from its JSON.
    /// </summary>
    public class Universalinterchange
    {
        public Body Body { get; set; }
    }
    public class Body
    {
        public Universaltransaction UniversalTransaction { get; set; }
    }
    public class Universaltransaction
    {
        public Transactioninfo TransactionInfo { get; set; }
    }
    public class Transactioninfo
    {
        public Datacontext DataContext { get; set; }
    }
    public class Datacontext
    {
        public Company Company { get; set; }
    }
    public class Company
    {
        public string Code { get; set; }
    }
}
