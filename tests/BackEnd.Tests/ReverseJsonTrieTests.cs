/*
 * Tests a trie that stores a dictionary of JSON values for each host and splits its nodes on
 * shared host endings. The cases insert a domain and its subdomain in both orders, and a host
 * equal to the ending left by splitting two earlier hosts. In each case every host must be listed
 * once and a query for it must return exactly its own dictionary.
 */
using MivoRia.Common.Core.IO;
using MivoRia.Hawk.Common.BackEndDataObjects.RealUser;
using Xunit;

namespace BackEnd.Tests;

public class ReverseJsonTrieTests
{
    [Theory]
    [InlineData(false)] // the parent domain first, then its subdomain
    [InlineData(true)]  // the subdomain first, then its parent domain
    public void A_domain_and_its_subdomain_each_get_their_own_leaf_in_either_order(bool subdomainFirst)
    {
        // Each host gets its own dictionary instance, so Assert.Same can tell which leaf a query
        // reached.
        var page = new Dictionary<string, JsonObject> { ["p"] = new JsonObject("index.html") };
        var style = new Dictionary<string, JsonObject> { ["p"] = new JsonObject("site.css") };
        var trie = new ReverseJsonTrie();
        if (subdomainFirst) trie.Add("static.example.com", style);
        trie.Add("example.com", page);
        if (!subdomainFirst) trie.Add("static.example.com", style);

        // The hosts are sorted before comparing, so the test does not depend on the order in which
        // the trie lists them.
        Assert.Equal(new[] { "example.com", "static.example.com" }, trie.Hosts.OrderBy(h => h));
        // Assert.Single needs exactly one result, so a subdomain query that also returned the
        // parent's dictionary would fail.
        Assert.Same(style, Assert.Single(trie.QueryHost("static.example.com")));
        Assert.Same(page, Assert.Single(trie.QueryHost("example.com")));
    }

    [Fact]
    public void A_host_equal_to_the_shared_ending_of_two_hosts_gets_its_own_leaf()
    {
        var shop = new Dictionary<string, JsonObject> { ["p"] = new JsonObject("index.html") };
        var trie = new ReverseJsonTrie();
        trie.Add("eshop.com", new Dictionary<string, JsonObject>());
        // "eshop.com" and "myshop.com" share the ending "shop.com", so adding this host splits the
        // path at that ending.
        trie.Add("myshop.com", new Dictionary<string, JsonObject>());
        trie.Add("shop.com", shop); // the split left a node "shop.com" with only "e" and "my" below it

        Assert.Equal(new[] { "eshop.com", "myshop.com", "shop.com" }, trie.Hosts.OrderBy(h => h));
        // A query for the new host must find only its own dictionary and nothing from the "e" or
        // "my" branches.
        Assert.Same(shop, Assert.Single(trie.QueryHost("shop.com")));
    }
}
