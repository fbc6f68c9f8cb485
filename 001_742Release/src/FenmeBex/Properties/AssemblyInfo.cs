using System.Runtime.CompilerServices;

// The tests reach the internal helpers whose rules the actions rest on (the e-mail macro finders).
[assembly: InternalsVisibleTo("FenmeBex.Tests")]
