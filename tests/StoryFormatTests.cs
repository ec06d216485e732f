/*
 * Checks the story pipeline end to end and piece by piece. A Twine 2 chapter is cut out of HTML,
 * imported as a Hashtable by SimpleXmlImporter and handed to Story.ParseTwine. The start passage's
 * text then goes through FormatParser.ParsePassageText for macros, ParsePassageLinks for links and
 * SplitPassageText for lines and tags. Other tests call the same FormatParser methods on small
 * strings, build the tag classes directly from tag text and check Clock's day rollover. Variables
 * live in a Hashtable each test passes in, keyed with the leading $, and ParsePassageText both
 * reads and writes it.
 */
using System.Collections;
using System.Globalization;
using OrbCreationExtensions;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class StoryFormatTests
{
    // A chapter as Twine 2 publishes it: quotes, apostrophes and '>' come as entities.
    const string Html = @"<html><body><tw-storydata name=""chapter_test"" startnode=""2"" creator=""Twine"" format=""Harlowe"" options="""" hidden>
<style role=""stylesheet"" id=""twine-user-stylesheet"" type=""text/twine-css"">tw-story { color: red; }</style>
<script role=""script"" id=""twine-user-script"" type=""text/twine-javascript"">if (a < b) { go(); }</script>
<tw-passagedata pid=""1"" name=""StoryData"" tags="""" position=""100,100"">$title Izzy&#39;s &quot;Night&quot;
$description A test &amp; more
$music Music/theme</tw-passagedata>
<tw-passagedata pid=""2"" name=""Start"" tags="""" position=""200,100"">(set: $contact_izzy to (datamap: &quot;name&quot;, &quot;Izzy&quot;, &quot;identified&quot;, true, &quot;bubble_name_color&quot;, 0xFF0000FF))(set: $trust to 2)
[write izzy 2]
Hey, it&#39;s (print: $contact_izzy&#39;s name)!
[bubble izzy 7:23pm]
[[Answer|Reply]]</tw-passagedata>
<tw-passagedata pid=""3"" name=""Reply"" tags="""" position=""300,100"">Bye</tw-passagedata>
</tw-storydata></body></html>";

    static Story LoadStory()
    {
        // The slice runs from the opening tag through the end of the closing tag, since end adds
        // the closing tag's length; the html and body wrapper is left out.
        int start = Html.IndexOf("<tw-storydata");
        int end = Html.IndexOf("</tw-storydata>") + "</tw-storydata>".Length;
        Hashtable imported = SimpleXmlImporter.Import(Html.Substring(start, end - start), false);
        Story story = new Story();
        // The importer keys its result by element name, so the story element is fetched under
        // "tw-storydata".
        story.ParseTwine(imported.GetHashtable("tw-storydata"));
        return story;
    }

    [Fact]
    public void TwineChapterBecomesTimelineTextAndLinks()
    {
        Story story = LoadStory();
        Assert.Equal("chapter_test", story.Name);
        Assert.Equal("Izzy's \"Night\"", story.data.title);
        Assert.Equal("A test & more", story.data.description);
        Assert.Equal("Music/theme", story.data.music);

        // StartNode is 1-based: startnode 2 gives index 1, which is the "Start" passage.
        Passage start = story.Passages[story.StartNode - 1];
        Assert.Equal("Start", start.Name);
        Hashtable variables = new Hashtable();
        // The variables table starts empty and is filled by the passage's (set:) macros as they
        // run.
        PassageTextResult text = FormatParser.ParsePassageText(start.Text, 0, variables);
        // Links are taken from the text after the macros ran, so the (print:) is already expanded
        // here.
        PassageLinksResult links = FormatParser.ParsePassageLinks(text.text);

        Assert.Equal("Izzy", variables.GetHashtable("$contact_izzy").GetString("name"));
        Assert.Equal(2, variables["$trust"]);
        // The printed name is substituted, but the apostrophe in the surrounding prose stays as
        // &#39;. The link line is gone and no empty entry is left for it.
        Assert.Equal(new[] { "[write izzy 2]", "Hey, it&#39;s Izzy!", "[bubble izzy 7:23pm]" }, FormatParser.SplitPassageText(links.text));
        Assert.Equal("Reply", Assert.Single(links.links).Name);
        Assert.Equal("Answer", links.links[0].Text);
    }

    [Fact]
    public void SetStoresNumbersTextArithmeticPossessivesAndDatamaps()
    {
        Hashtable variables = new Hashtable();
        // "it" stands for the variable's current value, so $n becomes 3 * 2. Every macro outputs
        // nothing, which leaves only "left".
        string text = FormatParser.ParsePassageText(
            "(set: $n to 3)(set: $n to it * 2)(set: $m to $n - 1)(set: $s to &quot;hi&quot;)(set: $bag&#39;s gold to 5)" +
            "(set: $c to 0xFF0000FF)(set: $d to (datamap: &quot;a&quot;, 1, &quot;b&quot;, &quot;two&quot;))(set: $hits to 1)(set: $hits to $hits + 1)left", 0, variables).text;

        Assert.Equal("left", text);
        // After "it * 2" the value is the float 6f, yet "$n - 1" is expected as the int 5 and
        // "$hits + 1" as the int 2.
        Assert.Equal(6f, variables["$n"]);
        Assert.Equal(5, variables["$m"]);
        Assert.Equal("hi", variables["$s"]);
        // The possessive form creates a Hashtable under $bag and stores gold inside it.
        Assert.Equal(5, variables.GetHashtable("$bag")["gold"]);
        // A hex literal is stored as a uint rather than an int.
        Assert.Equal(0xFF0000FFu, variables["$c"]);
        Assert.Equal(1, variables.GetHashtable("$d")["a"]);
        Assert.Equal("two", variables.GetHashtable("$d")["b"]);
        Assert.Equal(2, variables["$hits"]);
    }

    [Fact]
    public void PutAppendsPrintFloorsAndCommentsGo()
    {
        // $items is never defined; the put macros create it as an ArrayList and append to it in
        // order.
        Hashtable variables = new Hashtable { { "$f", 2.7f }, { "$s", "Izzy" }, { "$d", new Hashtable() } };
        string text = FormatParser.ParsePassageText("(put: &quot;key&quot; into $items)(put: 4 into $items)<!-- note -->(print: $f) and (print: $s)(print: $d&#39;s none)", 0, variables).text;

        Assert.Equal(new ArrayList { "key", 4 }, variables["$items"]);
        // 2.7 prints as "2". "$d's none" prints nothing because the datamap has no such key, and
        // the HTML comment is dropped.
        Assert.Equal("2 and Izzy", text);
    }

    [Theory]
    [InlineData(1, "one")]
    [InlineData(2, "two")]
    [InlineData(3, "other")]
    public void IfElseifElseKeepOnlyTheChosenHook(int roll, string expected)
    {
        Hashtable variables = new Hashtable { { "$roll", roll }, { "$name", "Izzy" } };
        string text = FormatParser.ParsePassageText(
            "(if: $roll is 1)[one](elseif: $roll is 2 and $name is &quot;Izzy&quot;)[two](else:)[other]", 0, variables).text;

        // Only the first hook whose condition holds survives: roll 2 also needs the name check,
        // and roll 3 falls through to (else:).
        Assert.Equal(expected, text);
    }

    [Fact]
    public void ConditionsCompareNegateAndCombine()
    {
        Hashtable variables = new Hashtable { { "$a", 3 }, { "$flag", true }, { "$map", new Hashtable { { "k", 1 } } } };

        // The encoded &gt; is read as '>', and a raw '<' is accepted as well.
        Assert.True(FormatParser.EvaluateConditional("$a &gt; 2", variables));
        Assert.False(FormatParser.EvaluateConditional("$a < 2", variables));
        Assert.False(FormatParser.EvaluateConditional("!$flag", variables));
        Assert.False(FormatParser.EvaluateConditional("$a is not 3", variables));
        // "or" gives true because $flag is true, even though $a is 3.
        Assert.True(FormatParser.EvaluateConditional("$a is 1 or $flag", variables));
        Assert.True(FormatParser.EvaluateConditional("$map contains &quot;k&quot;", variables));
        // Hooks nest: the outer condition holds and so does the inner one, so only "deep" remains.
        Assert.Equal("deep", FormatParser.ParsePassageText("(if: $a is 3)[(if: $flag)[deep](else:)[no]]", 0, variables).text);
    }

    [Fact]
    public void LinksComeInBothFormsAndAPassageWithoutGoesToGameOver()
    {
        PassageLinksResult result = FormatParser.ParsePassageLinks("text [[Go on|next]] [[Stay->here]] [[loop]] [[Hide|cellar: &dark]]");

        // Each link is removed entirely and only the spaces between them stay: "text " plus three
        // more spaces.
        Assert.Equal("text    ", result.text);
        Assert.Equal(new[] { "next", "here", "loop", "cellar" }, result.links.ConvertAll(l => l.Name));
        Assert.Equal(new[] { "Go on", "Stay", "loop", "Hide" }, result.links.ConvertAll(l => l.Text));
        // The ": &dark" suffix after the name becomes a requirement, with '&' turned into '$'.
        Assert.Equal("$dark", result.links[3].Requirement);
        // A passage with no links gets a single link to "gameover".
        Assert.Equal("gameover", Assert.Single(FormatParser.ParsePassageLinks("no links").links).Name);
    }

    [Fact]
    public void SplitSeparatesTagsFromTextAndKeepsNestedTags()
    {
        // Tags on their own lines become separate entries, and a tag with nested brackets stays
        // whole.
        Assert.Equal(new[] { "Hi", "[bubble izzy 7:23pm]", "[img [x]]", "tail" },
            FormatParser.SplitPassageText("Hi\n[bubble izzy 7:23pm]\n[img [x]]\ntail"));
        // Blank leading and trailing lines yield no entries.
        Assert.Equal(new[] { "plain" }, FormatParser.SplitPassageText("\nplain\n"));
    }

    [Fact]
    public void StyleTagsBecomeRichText()
    {
        // Doubled encoded apostrophes also mean bold, while a lone &#39; becomes a typographic
        // apostrophe.
        Assert.Equal("<i>a</i> <b>b</b> <b>c</b> x<sup>2</sup> it’s",
            FormatParser.ReplaceStyleTags("//a// ''b'' &#39;&#39;c&#39;&#39; x^^2^^ it&#39;s"));
        // Parentheses that are not a macro are kept, and (inline: smile) becomes a sprite tag
        // named with an emoji_ prefix.
        Assert.Equal("Hi (you) <sprite=\"emoji\" name=\"emoji_smile\">", FormatParser.ParsePassageText("Hi (you) (inline: smile)", 0, new Hashtable()).text);
    }

    [Fact]
    public void SoundTagsGiveTypeAndName()
    {
        SoundEffect quoted = FormatParser.ParseSoundEffectFromTag("[sound loop &quot;Music/night theme&quot;]");
        SoundEffect once = FormatParser.ParseSoundEffectFromTag("[sound \"Effects/knock\"]");
        SoundEffect stop = FormatParser.ParseSoundEffectFromTag("[sound stop]");
        SoundEffect plain = FormatParser.ParseSoundEffectFromTag("[sound fadeout Music/theme]");

        Assert.Equal(("loop", "Music/night theme"), (quoted.type, quoted.sound));
        Assert.Equal(("once", "Effects/knock"), (once.type, once.sound));
        // "stop" alone gives an empty sound name.
        Assert.Equal(("stop", ""), (stop.type, stop.sound));
        // Without a type word the type is "once". Quotes, raw or encoded, are stripped and the
        // spaces inside them kept.
        Assert.Equal(("fadeout", "Music/theme"), (plain.type, plain.sound));
    }

    [Fact]
    public void TagParsersReadTheirArguments()
    {
        Bubble theirs = new Bubble("[bubble izzy 7:23pm]");
        Bubble yours = new Bubble("[bubble you_izzy 11:05am voice]");
        // With a plain sender, "to" is "you", the time gains a space before am/pm, and voice is
        // set only by a trailing "voice".
        Assert.Equal(("izzy", "you", "7:23 pm", false), (theirs.sender, theirs.to, theirs.time, theirs.voice));
        // "you_izzy" splits on the underscore into sender and recipient, and Contact() gives
        // "izzy".
        Assert.Equal(("you", "izzy", "11:05 am", true, "izzy"), (yours.sender, yours.to, yours.time, yours.voice, yours.Contact()));

        CultureInfo culture = CultureInfo.CurrentCulture;
        CultureInfo comma = (CultureInfo)CultureInfo.InvariantCulture.Clone();
        (comma.NumberFormat.NumberDecimalSeparator, comma.NumberFormat.NumberGroupSeparator) = (",", ".");
        // With a comma decimal separator in effect, 1.5 and 2.5 still parse as 1.5 and 2.5, so
        // these parsers do not follow the current culture. The culture is restored before the
        // asserts.
        CultureInfo.CurrentCulture = comma;
        // "izzy_group1" splits into sender izzy and recipient group1.
        ActionEntry write = new ActionEntry(ActionType.WRITE, "[write izzy_group1 1.5]");
        FadeToBlackAction fade = new FadeToBlackAction(ActionType.FADE_TO_BLACK, "[fadetoblack 2.5 &quot;Later&quot;]");
        CultureInfo.CurrentCulture = culture;
        Assert.Equal(("izzy", "group1", 1.5f), (write.sender, write.to, write.duration));
        Assert.Equal(2f, new ActionEntry(ActionType.PAUSE, "[pause 2]").duration);

        TimeAction time = new TimeAction(ActionType.TIME, "[time izzy 9:15pm]");
        // Unlike Bubble, TimeAction keeps the time text exactly as written.
        Assert.Equal(("izzy", "9:15pm"), (time.contact, time.time));
        Assert.Equal(("Later", 2.5f), (fade.text, fade.duration));
        Assert.Equal("bob", new IndentifyAction(ActionType.IDENTIFY, "[identify bob]").contact);
        Assert.Equal("TeleNet", new ISPAction(ActionType.ISP, "[isp \"TeleNet\"]").isp);
        GeneralNotification notice = new GeneralNotification(ActionType.GENERAL_NOTIFICATION, "[notification icon_battery &quot;Battery low&quot;]");
        Assert.Equal(("icon_battery", "Battery low"), (notice.image, notice.text));
        Assert.True(new EffectAction(ActionType.RAIN, "[rain]").activate);
        // A "stop" argument clears activate.
        Assert.False(new EffectAction(ActionType.RAIN, "[rain stop]").activate);
        Assert.Equal("loop", new SoundAction(ActionType.SOUND, "[sound loop Effects/rain]").soundEffect.type);
    }

    [Fact]
    public void ClockRollsOverMidnight()
    {
        Clock clock = new Clock();
        clock.Reset(3, 0, 0);
        clock.UpdateTime("11:30 pm");
        Assert.Equal((3, 23, 30), (clock.day, clock.hour, clock.minute));
        // 12:05am is earlier than 11:30 pm, so the day advances from 3 to 4.
        clock.UpdateTime("12:05am");
        Assert.Equal((4, 0, 5), (clock.day, clock.hour, clock.minute));
        Assert.Equal("FRI", clock.GetDay());
        // The same time given again does not advance the day.
        clock.UpdateTime("12:05 am");
        Assert.Equal(4, clock.day);
        // GetMinutes counts from day 0: 4 * 1440 + 5 = 5765.
        Assert.Equal(4 * 24 * 60 + 5, clock.GetMinutes());
        // "noon" is not in h:mm form and leaves the time at 0:05.
        clock.UpdateTime("noon");
        Assert.Equal((0, 5), (clock.hour, clock.minute));
    }
}
