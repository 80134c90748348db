/*
 * The plain texts a reading is composed from (hexagram briefs, trigram roles, Ti/Yong themes,
 * mutual and changed paths, seasonal strength, timing, the year fortune, external responses and
 * compatibility relations) and the glossary, held in the entry records of BaikaPro.Text.Models.
 * Each Find takes the string keys the callers build: enum member names ("YongShengTi", "Wang",
 * "Wood"), the theme and role ids of BaikaTextKeys, the Japanese trigram name and the ten-response
 * kind label. A key that is not written returns null, and the callers fall back to "".
 */
using BaikaPro.Text.Models;

namespace BaikaPro.Text;

/// <summary>
/// 鑑定文の基本の文章と用語辞典です。
/// </summary>
public sealed class BaikaTextRepository
{
    /// <summary>
    /// 十応の種類。ten_responses.csv の kind と同じ表記で、方応から言語応までの順に並びます。
    /// </summary>
    public static IReadOnlyList<string> ExternalKinds { get; } =
        ["方応", "日応", "刻応", "外応", "天時応", "地理応", "人事応", "動物応", "静物応", "言語応"];

    /// <summary>用語辞典。</summary>
    public IReadOnlyList<GlossaryEntry> Glossary => GlossaryEntries;

    /// <summary>卦番号 1..64 の短い卦意を返します。</summary>
    public string? FindHexagramBrief(int no) => HexagramBriefs.GetValueOrDefault(no)?.Text;

    /// <summary>八卦名（乾など）と役割 ti/yong/hu/bian の文章を返します。</summary>
    public string? FindTrigramRole(string trigram, string role) => TrigramRoles.GetValueOrDefault((trigram, role))?.Text;

    /// <summary>体用の関係とテーマ（general/love/work/people/money/health）の文章を返します。</summary>
    public string? FindTiYongTheme(string relation, string theme) => TiYongThemes.GetValueOrDefault((relation, theme))?.Text;

    /// <summary>段階 mutual/changed と体から見た関係の文章を返します。</summary>
    public string? FindHuHen(string stage, string relation) => HuHens.GetValueOrDefault((stage, relation))?.Text;

    /// <summary>旺衰（Wang..Si）の文章を返します。</summary>
    public string? FindWangShuai(string state) => WangShuais.GetValueOrDefault(state)?.Text;

    /// <summary>体を生ずる五行（Wood..Water）の応期の文章を返します。</summary>
    public string? FindTiming(string element) => Timings.GetValueOrDefault(element)?.Text;

    /// <summary>期間（year）と最も多い関係の運勢文を返します。</summary>
    public string? FindFortune(string period, string relation) => Fortunes.GetValueOrDefault((period, relation))?.Text;

    /// <summary>十応の種類の説明を返します。</summary>
    public string? FindExternalKind(string kind) => Externals.GetValueOrDefault((kind, AnyKey))?.Text;

    /// <summary>観測の八卦と体との関係の文章を返します。"Unrecognized" は対応なしの観測の文章です。</summary>
    public string? FindExternalRelation(string relation) => Externals.GetValueOrDefault((AnyKey, relation))?.Text;

    /// <summary>相性で A の体から見た B の体との関係の文章を返します。</summary>
    public string? FindRelation(string relation) => Relations.GetValueOrDefault(relation)?.Text;

    /// <summary>
    /// An ExternalEntry with this Kind is a relation text and one with this Relation is a kind text
    /// (BaikaTextKeys.ExternalAnyKind).
    /// </summary>
    private const string AnyKey = "*";

    /// <summary>
    /// Glossary hands back this list itself, so terms come out in the order written here, fourteen
    /// in all. Unlike the other tables it is not indexed, so nothing rejects a repeated term and
    /// both copies would be listed. The 体用の関係 entry gives the ranking YongShengTi, BiHe, TiKeYong,
    /// TiShengYong, YongKeTi, which is the same order the relation rows follow in every table
    /// below.
    /// </summary>
    private static readonly IReadOnlyList<GlossaryEntry> GlossaryEntries =
    [
        new("体", "自分自身や問う側を表す経卦です。動爻のない側の卦が体になります。"),
        new("用", "問う事柄や相手を表す経卦です。動爻のある側の卦が用になります。"),
        new("本卦", "起卦して最初に得る卦で、今の状況を表します。"),
        new("互卦", "本卦の二〜四爻と三〜五爻から作る卦で、事の経過や内情を表します。"),
        new("変卦", "本卦の動爻の陰陽を反転して得る卦で、事の結末を表します。"),
        new("動爻", "六爻のうち変化する一爻です。体と用を分け、変卦を導きます。"),
        new("八卦", "乾・兌・離・震・巽・坎・艮・坤の八つの経卦です。上下に重ねて六十四卦を作ります。"),
        new("体用の関係", "体と用の五行の生剋で吉凶を判じます。標準の序列は用生体・比和・体剋用・体生用・用剋体です。"),
        new("比和", "体と用が同じ五行である関係で、気が合い穏やかに進む吉とみます。"),
        new("五行の生剋", "木・火・土・金・水が互いを生じ（木→火→土→金→水→木）、剋す（木→土→水→火→金→木）関係です。"),
        new("旺相休囚死", "月の五行に対する卦の勢いを五段階で表したもので、旺が最も強く、死が最も弱い状態です。"),
        new("先天数", "乾1・兌2・離3・震4・巽5・坎6・艮7・坤8と八卦に振る数で、数から卦を立てるときに用います。"),
        new("十応", "問いを立てたときの方角・日・時刻・出来事・天気・場所・人・動物・物・言葉を八卦に置き換え、体との生剋で読みを補う観測です。"),
        new("応期", "物事が動く時期の目安です。体を生ずる五行や体と同じ五行の十二支、先天数から推します。"),
    ];

    /// <summary>
    /// The sixty-four briefs are indexed by their number through ToDictionary. ToDictionary throws
    /// on a repeated key, so a duplicated number would make the type fail to initialize on first
    /// use instead of being quietly overwritten. FindHexagramBrief returns only Text, and the name
    /// column is never read by it. For example, FindHexagramBrief(11) gives the 地天泰 sentence, while
    /// 0 or 65 find no entry and give null.
    /// </summary>
    private static readonly IReadOnlyDictionary<int, HexagramBriefEntry> HexagramBriefs = new HexagramBriefEntry[]
    {
        new(1, "乾為天", "剛健な天の気が重なる卦です。志を立てて力強く進む時ですが、驕りは慎みます。"),
        new(2, "坤為地", "大地のように受け入れ従う卦です。人を立てて支える側に回ると実りを得ます。"),
        new(3, "水雷屯", "芽が地を破ろうと悩む卦です。始まりの苦労が多い時は、焦らず足場を固めます。"),
        new(4, "山水蒙", "山の下に霧がかかる卦です。見通しが利かない時は、よい師に学ぶと道が開けます。"),
        new(5, "水天需", "雨雲を待つ卦です。時が熟すのを落ち着いて待ち、その間に備えを整えます。"),
        new(6, "天水訟", "天と水が背き合う争いの卦です。言い分を通すより、早めに折り合う道を探ります。"),
        new(7, "地水師", "地の下に水を蓄える軍の卦です。正しい目的と統率があれば、人をまとめて事を成せます。"),
        new(8, "水地比", "地の上に水が親しむ卦です。信頼できる人と早めに手を結ぶと和が生まれます。"),
        new(9, "風天小畜", "小さく蓄える卦です。雲はあっても雨にならない時期は、大きく動かず力を溜めます。"),
        new(10, "天沢履", "虎の尾を踏む卦です。危うい場面でも礼を守って慎重に歩めば、無事に通れます。"),
        new(11, "地天泰", "天地の気が交わる安泰の卦です。物事が通じやすい時ですが、盛りのうちに次の備えをします。"),
        new(12, "天地否", "天地の気が交わらない閉塞の卦です。無理に動かず、内に力を養って時を待ちます。"),
        new(13, "天火同人", "人と志を同じくする卦です。私心を離れて広く協力を求めると事が運びます。"),
        new(14, "火天大有", "天上に日が輝く卦です。恵みを独り占めせず分かち合うと、盛運が保たれます。"),
        new(15, "地山謙", "高い山が地の下にへりくだる卦です。謙虚な姿勢が人の信頼と実りを招きます。"),
        new(16, "雷地豫", "雷が地上に出て喜ぶ卦です。準備の整った事は勢いよく進みますが、油断は禁物です。"),
        new(17, "沢雷随", "時と人に随う卦です。自分を押し通すより、よい流れに従うと道が開けます。"),
        new(18, "山風蠱", "器の中に虫がわく卦です。積もった問題を改め、立て直しに取りかかる時です。"),
        new(19, "地沢臨", "上が下に臨む卦です。運気が伸び始める時ですが、盛りの後の衰えも見越して動きます。"),
        new(20, "風地観", "風が地上を巡る観察の卦です。動く前によく見て、自らの姿も省みます。"),
        new(21, "火雷噬嗑", "口の中の障りを噛み砕く卦です。妨げは、はっきり断ち切ると通じます。"),
        new(22, "山火賁", "山の下に火が照る飾りの卦です。体裁を整えるのはよいですが、中身を伴わせることが肝心です。"),
        new(23, "山地剥", "山が崩れて剥がれ落ちる卦です。衰えの時は無理をせず、守りを固めて静かに過ごします。"),
        new(24, "地雷復", "一陽が地の下に戻る回復の卦です。再び動き出す兆しを大切に育てます。"),
        new(25, "天雷无妄", "作為のない誠の卦です。欲や策を捨てて自然に任せると、思わぬ災いを避けられます。"),
        new(26, "山天大畜", "大いに蓄える卦です。力と学びを内に溜め、機が熟してから大きく用います。"),
        new(27, "山雷頤", "あごで口を養う卦です。食事と言葉を慎み、心身をよく養うことが土台になります。"),
        new(28, "沢風大過", "棟木がたわむ過重の卦です。負担が大きすぎる時は、覚悟を決めて支えを組み直します。"),
        new(29, "坎為水", "険しい水が重なる卦です。困難の中でも誠を失わず、一歩ずつ抜け出します。"),
        new(30, "離為火", "明るい火が重なる卦です。よいものに付き従い、知恵と礼を明らかにすると輝きます。"),
        new(31, "沢山咸", "若い男女が感じ合う卦です。素直な心で通じ合うと縁が結ばれます。"),
        new(32, "雷風恒", "変わらぬ道を保つ卦です。決めた方針を根気よく続けることが実りになります。"),
        new(33, "天山遯", "退いて身を避ける卦です。形勢が不利な時は潔く引き、力を温存します。"),
        new(34, "雷天大壮", "勢いの盛んな卦です。力が満ちる時ほど、猪突せず正しい筋道を守ります。"),
        new(35, "火地晋", "日が地上に昇る卦です。努力が認められて進む時で、明るく誠実に振る舞います。"),
        new(36, "地火明夷", "明るさが地の下に隠れる卦です。才を表に出さず、耐えて時を待ちます。"),
        new(37, "風火家人", "家の中を整える卦です。身近な人との役割と約束を正すと、全体が安定します。"),
        new(38, "火沢睽", "火と沢が背き合う卦です。考えの違いは大事で争わず、小さな合意から重ねます。"),
        new(39, "水山蹇", "行く手を山と水にふさがれる卦です。無理に進まず、助けを求めて身を省みます。"),
        new(40, "雷水解", "雷雨で氷が解ける卦です。困難がほどける時は、過ぎたことを許して早めに動きます。"),
        new(41, "山沢損", "下を減らして上を益す卦です。一時の損や節約が、後の実りにつながります。"),
        new(42, "風雷益", "上を減らして下を益す卦です。人のために動くほど、自らも益を得る好機です。"),
        new(43, "沢天夬", "決断して断ち切る卦です。よくないものを除く時ですが、強引にならず公明に行います。"),
        new(44, "天風姤", "思いがけず出会う卦です。縁は生まれやすい一方、相手をよく見極めることが大切です。"),
        new(45, "沢地萃", "人や物が集まる卦です。集まりの中心に誠を置き、不測の事態への備えも怠らずにおきます。"),
        new(46, "地風升", "地の中から木が伸びる卦です。一歩ずつ着実に積み上げると上昇していきます。"),
        new(47, "沢水困", "沢の水が涸れる困窮の卦です。言葉より行いで信を示し、苦しい時を耐え抜きます。"),
        new(48, "水風井", "井戸の卦です。変わらず人を養う源を大切にし、手入れを怠らないことが肝心です。"),
        new(49, "沢火革", "古いものを改める変革の卦です。時機を見て改めれば、人の信を得て新しく変われます。"),
        new(50, "火風鼎", "鼎で煮炊きする卦です。新しい体制を整え、人材と知恵を養うと安定します。"),
        new(51, "震為雷", "雷が重なって轟く卦です。驚く出来事にも慌てず、身を正せば後に笑いがあります。"),
        new(52, "艮為山", "山が重なって止まる卦です。動くべきでない時はとどまり、心を静めます。"),
        new(53, "風山漸", "山の上の木が徐々に育つ卦です。順序を踏んで少しずつ進めると実ります。"),
        new(54, "雷沢帰妹", "若い娘が嫁ぐ卦です。順序を欠いた進め方は後に悔いを残すため、分をわきまえます。"),
        new(55, "雷火豊", "盛大な豊かさの卦です。最も盛んな時ですが、満ちれば欠けることを心に留めます。"),
        new(56, "火山旅", "山上の火が移ろう旅の卦です。仮の身の上では、控えめに礼を守って過ごします。"),
        new(57, "巽為風", "風が重なって入る卦です。柔らかく従いながら、物事に深く浸透していきます。"),
        new(58, "兌為沢", "沢が重なって喜ぶ卦です。明るい言葉が人を和ませますが、口先に流されないようにします。"),
        new(59, "風水渙", "風が水面を散らす卦です。わだかまりを解き、散った心を一つにまとめ直します。"),
        new(60, "水沢節", "沢が水をほどよく蓄える節度の卦です。程よい区切りと節約が安定を生みます。"),
        new(61, "風沢中孚", "内なる誠の卦です。真心は言葉を越えて相手に通じます。"),
        new(62, "雷山小過", "小さく過ぎる卦です。大きな事は控え、身近で小さな事を丁寧に行います。"),
        new(63, "水火既済", "すでに成し遂げた卦です。整った状態ほど崩れやすいため、守りと点検を怠らずにおきます。"),
        new(64, "火水未済", "まだ成らない卦です。完成の手前にある時は、慎重に最後の詰めを進めます。"),
    }.ToDictionary(e => e.No);

    /// <summary>
    /// The role texts are indexed by the pair (trigram, role): eight trigrams times the four roles
    /// ti, yong, hu and bian make thirty-two rows. The default string comparison in the tuple key
    /// is ordinal and case-sensitive, so FindTrigramRole("坎", "hu") finds the 坎 mutual-stage text,
    /// but "Ti", a romanised trigram name or a trigram written with surrounding spaces finds
    /// nothing and returns null.
    /// </summary>
    private static readonly IReadOnlyDictionary<(string, string), TrigramRoleEntry> TrigramRoles = new TrigramRoleEntry[]
    {
        new("乾", "ti", "体が乾（天）のときは、ご自身が筋を通して決断し、責任を引き受ける立場にあります。"),
        new("乾", "yong", "用が乾のときは、目上の人や大きな組織、意志の強い相手が事柄の中心にあります。"),
        new("乾", "hu", "経過に乾が現れると、途中で決断や主導を求められる場面があります。"),
        new("乾", "bian", "結末に乾が現れると、大きな枠が定まり、筋の通った形に収まりやすくなります。"),
        new("兌", "ti", "体が兌（沢）のときは、ご自身の明るい言葉と人当たりが力になります。"),
        new("兌", "yong", "用が兌のときは、話し合いや会食、楽しみごとが事柄の中心にあります。"),
        new("兌", "hu", "経過に兌が現れると、途中で交渉や歓談など言葉を交わす場面が増えます。"),
        new("兌", "bian", "結末に兌が現れると、喜びや和やかな語らいで締めくくられやすくなります。"),
        new("離", "ti", "体が離（火）のときは、ご自身の見識と表現する力が支えになります。"),
        new("離", "yong", "用が離のときは、文書や資格、評判など目に見える事柄が中心にあります。"),
        new("離", "hu", "経過に離が現れると、途中で物事が明るみに出たり、書面を交わしたりする場面があります。"),
        new("離", "bian", "結末に離が現れると、成果がはっきり形になり、人目に触れやすくなります。"),
        new("震", "ti", "体が震（雷）のときは、ご自身の行動力と思い切りが道を開きます。"),
        new("震", "yong", "用が震のときは、急な動きや新しい始まり、驚くような出来事が中心にあります。"),
        new("震", "hu", "経過に震が現れると、途中で思わぬ動きが起こり、すぐに対応する場面があります。"),
        new("震", "bian", "結末に震が現れると、事が動き出し、次の始まりにつながりやすくなります。"),
        new("巽", "ti", "体が巽（風）のときは、ご自身の柔軟さと調整する力が生きてきます。"),
        new("巽", "yong", "用が巽のときは、連絡や往来、人づての話が事柄の中心にあります。"),
        new("巽", "hu", "経過に巽が現れると、途中で話が行き来し、細かな調整が続きます。"),
        new("巽", "bian", "結末に巽が現れると、話がまとまり、遠くまで広がっていきやすくなります。"),
        new("坎", "ti", "体が坎（水）のときは、ご自身の粘り強さと知恵で困難を越えていく立場です。"),
        new("坎", "yong", "用が坎のときは、悩みごとや隠れた事情、難しい課題が事柄の中心にあります。"),
        new("坎", "hu", "経過に坎が現れると、途中で苦労や行き詰まりがあり、慎重さが求められます。"),
        new("坎", "bian", "結末に坎が現れると、課題が残りやすいため、次への備えを整えておきます。"),
        new("艮", "ti", "体が艮（山）のときは、ご自身の落ち着きと踏みとどまる力が頼りになります。"),
        new("艮", "yong", "用が艮のときは、足止めや区切り、蓄えや不動産が事柄の中心にあります。"),
        new("艮", "hu", "経過に艮が現れると、途中で足踏みする時期があり、立ち止まって見直す機会になります。"),
        new("艮", "bian", "結末に艮が現れると、事がひとまず止まり、一つの区切りを迎えやすくなります。"),
        new("坤", "ti", "体が坤（地）のときは、ご自身の誠実さと地道に支える力が土台になります。"),
        new("坤", "yong", "用が坤のときは、家庭や職場の日常、多くの人の協力が事柄の中心にあります。"),
        new("坤", "hu", "経過に坤が現れると、途中で周囲に合わせ、こつこつと積み上げる時期が続きます。"),
        new("坤", "bian", "結末に坤が現れると、周囲の支えを得て、穏やかに受け入れられる形に落ち着きます。"),
    }.ToDictionary(e => (e.Trigram, e.Role));

    /// <summary>
    /// The theme texts are indexed by (relation, theme), with five relations times the six themes
    /// general, love, work, people, money and health making thirty rows. The relation half must
    /// match the enum member name exactly. For example, FindTiYongTheme("BiHe", "money") returns
    /// the balanced-income sentence, and FindTiYongTheme("bihe", "money") or an unlisted theme such
    /// as "study" returns null.
    /// </summary>
    private static readonly IReadOnlyDictionary<(string, string), TiYongThemeEntry> TiYongThemes = new TiYongThemeEntry[]
    {
        new("YongShengTi", "general", "用が体を生じる最もよい関係で、周囲の助けを受けて物事が順調に運びやすい流れです。"),
        new("YongShengTi", "love", "相手から好意や歩み寄りが寄せられやすい時です。素直に受け止めると縁が深まります。"),
        new("YongShengTi", "work", "上司や取引先の後押しを得やすく、提案や相談が通りやすい時です。"),
        new("YongShengTi", "people", "人の厚意に恵まれる時です。受けた助けには早めに礼を返すと縁が続きます。"),
        new("YongShengTi", "money", "収入や援助が入りやすい流れです。入った分の使い道は先に決めておきます。"),
        new("YongShengTi", "health", "回復を助ける力が働きやすい時です。休養と規則正しい暮らしで調子を整えてください。"),
        new("BiHe", "general", "体と用が同じ五行で並ぶ比和は、気が合い穏やかに進む関係で、協力して事を運べます。"),
        new("BiHe", "love", "価値観の近い相手と穏やかに心が通う時です。気取らない自然な交流が合います。"),
        new("BiHe", "work", "仲間と足並みがそろい、分担して進める仕事がはかどります。"),
        new("BiHe", "people", "気心の知れた人との関係が安定する時です。同じ目標を持つ人と力を合わせると実ります。"),
        new("BiHe", "money", "収支が釣り合い安定する時です。大きな賭けより堅実な管理が向いています。"),
        new("BiHe", "health", "心身の調子が安定しやすい時です。いつもの生活の調子を崩さないことが何よりの養生です。"),
        new("TiKeYong", "general", "体が用を剋す体剋用は、手間はかかるものの、ご自身の力で物事を制して成し遂げられる関係です。"),
        new("TiKeYong", "love", "こちらの働きかけで関係を進められますが、相手の気持ちを確かめながら進めます。"),
        new("TiKeYong", "work", "主導権を握って成果を挙げられます。手間がかかるため、段取りを細かく分けて進めます。"),
        new("TiKeYong", "people", "ご自身が場をまとめる立場になりやすい時です。相手の事情を聞く姿勢が信頼につながります。"),
        new("TiKeYong", "money", "努力次第で利益を得られますが、手に入るまで時間がかかるため、焦らず積み上げます。"),
        new("TiKeYong", "health", "気力で乗り切れる時ですが、無理を重ねやすいため、疲れを感じたら早めに休んでください。"),
        new("TiShengYong", "general", "体が用を生じる体生用は、ご自身の力が外へ流れ出る関係で、労多くして実りが少なくなりやすい形です。"),
        new("TiShengYong", "love", "尽くす側に回りやすい時です。相手に合わせすぎず、ご自身の気持ちも言葉にして伝えます。"),
        new("TiShengYong", "work", "手間や持ち出しが増えやすい時です。引き受ける仕事の範囲と上限を先に決めておきます。"),
        new("TiShengYong", "people", "頼まれごとが重なりやすい時です。できることとできないことを率直に伝えると関係が長続きします。"),
        new("TiShengYong", "money", "出費がかさみやすい時です。貸し借りや衝動的な買い物は控えめにします。"),
        new("TiShengYong", "health", "気力や体力を消耗しやすい時です。睡眠と食事を整え、休む日を先に予定に入れてください。"),
        new("YongKeTi", "general", "用が体を剋す用剋体は、外からの圧力や障りを受けやすい関係で、守りを固めて慎重に動くことが大切です。"),
        new("YongKeTi", "love", "相手の都合や周囲の事情に振り回されやすい時です。結論を急がず、距離を保って見守ります。"),
        new("YongKeTi", "work", "負担や制約が増えやすい時です。約束は文面で確かめ、無理な条件は早めに相談します。"),
        new("YongKeTi", "people", "意見の衝突や誤解が生じやすい時です。正面からぶつからず、信頼できる人に相談します。"),
        new("YongKeTi", "money", "損失や予定外の支出に注意が要る時です。大きな契約や投資は見送るのが無難です。"),
        new("YongKeTi", "health", "体調を崩しやすい時です。無理をせず休養を優先し、気になる症状は医療機関にご相談ください。"),
    }.ToDictionary(e => (e.Relation, e.Theme));

    /// <summary>
    /// The stage texts are indexed by (stage, relation), and only the stages mutual and changed are
    /// written, giving ten rows. Asking for any other stage, such as "primary", returns null for
    /// every relation. The stage id comes first in the key, which is the reverse of the argument
    /// order in the theme table above.
    /// </summary>
    private static readonly IReadOnlyDictionary<(string, string), HuHenEntry> HuHens = new HuHenEntry[]
    {
        new("mutual", "YongShengTi", "経過の途中で助けや追い風が加わり、中盤から物事が運びやすくなります。"),
        new("mutual", "BiHe", "経過は穏やかで、途中で大きく乱れることなく進みます。"),
        new("mutual", "TiKeYong", "経過の途中では手間がかかりますが、ご自身の工夫で整えていけます。"),
        new("mutual", "TiShengYong", "経過の途中で力や費用の持ち出しが増えやすく、配分に気を配る必要があります。"),
        new("mutual", "YongKeTi", "経過の途中で障りや負担が生じやすく、守りを固めて慎重に進むことが大切です。"),
        new("changed", "YongShengTi", "結末は周囲の支えを得て、よい形に収まりやすい見通しです。"),
        new("changed", "BiHe", "結末は穏やかで、これまでの延長線上に安定して落ち着きます。"),
        new("changed", "TiKeYong", "結末は努力次第で形になり、手間をかけた分の手応えが得られます。"),
        new("changed", "TiShengYong", "結末ではご自身の力が外へ流れやすいため、区切りの線を前もって決めておくと安心です。"),
        new("changed", "YongKeTi", "結末は思うようにまとまりにくい見通しです。条件や進め方を早めに見直しておきます。"),
    }.ToDictionary(e => (e.Stage, e.Relation));

    /// <summary>
    /// The five seasonal states are indexed by their romanised names, and they are written from
    /// Wang, the strongest, down to Si, the weakest, as the glossary describes. For example,
    /// FindWangShuai("Qiu") returns the held-down text. A state name in Japanese, such as 旺, has no
    /// row and gives null.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, WangShuaiEntry> WangShuais = new WangShuaiEntry[]
    {
        new("Wang", "月の気と同じ五行で最も勢いが強く、力を存分に発揮できる状態です。"),
        new("Xiang", "月の気に生じられて勢いが増しつつあり、伸びていく力を持つ状態です。"),
        new("Xiu", "月の気を生じて力を使い終えた状態で、休んで力を養う時です。"),
        new("Qiu", "月の気を剋す立場にありながら押さえ込まれ、思うように力を出しにくい状態です。"),
        new("Si", "月の気に剋されて最も勢いが弱く、無理をせず守りに徹したい状態です。"),
    }.ToDictionary(e => e.State);

    /// <summary>
    /// The timing texts are indexed by the English element name, one row for each of the five
    /// elements. Each text names the direction, time of day or setting of the element that produces
    /// the body. FindTiming("Metal") returns the west-and-evening text. A lowercase name such as
    /// "metal" returns null.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, TimingEntry> Timings = new TimingEntry[]
    {
        new("Wood", "木の気が体を助けます。東の方角や朝の時間、草木に触れる場面が好機の目安です。"),
        new("Fire", "火の気が体を助けます。南の方角や昼の時間、明るい場や人前に出る場面が好機の目安です。"),
        new("Earth", "土の気が体を助けます。季節の変わり目や落ち着いた場所、地道なやり取りが好機の目安です。"),
        new("Metal", "金の気が体を助けます。西の方角や夕方、決断や整理に向いた場面が好機の目安です。"),
        new("Water", "水の気が体を助けます。北の方角や夜の静かな時間、人の話に耳を傾ける場面が好機の目安です。"),
    }.ToDictionary(e => e.Element);

    /// <summary>
    /// The fortune texts are indexed by (period, relation). Rows are written for year, month and
    /// day, five relations each, so FindFortune("month", "BiHe") or FindFortune("day", "YongKeTi")
    /// also find a text, not only year. Any other period gives null.
    /// </summary>
    private static readonly IReadOnlyDictionary<(string, string), FortuneEntry> Fortunes = new FortuneEntry[]
    {
        new("year", "YongShengTi", "周囲の助けに恵まれる年が多く、新しい事を始めるのに向いた時期です。"),
        new("year", "BiHe", "穏やかで安定した年が多く、これまでの歩みを着実に固めるのに向いた時期です。"),
        new("year", "TiKeYong", "努力が成果につながる年が多い時期ですが、手間がかかるため計画的に進めます。"),
        new("year", "TiShengYong", "力や費用の持ち出しが多くなりやすい時期です。引き受ける範囲を絞ると消耗を防げます。"),
        new("year", "YongKeTi", "外からの負担を受けやすい時期です。大きな勝負は避け、守りを固めて過ごします。"),
        new("month", "YongShengTi", "周囲の助けを得やすい月です。新しい話や誘いには前向きに応じてみるとよいでしょう。"),
        new("month", "BiHe", "落ち着いて過ごしやすい月です。日々の務めを丁寧に重ねると流れが整います。"),
        new("month", "TiKeYong", "手を掛けた分だけ形になる月です。段取りを決めて一つずつ片づけていきます。"),
        new("month", "TiShengYong", "力や出費が外へ流れやすい月です。予定を詰め込みすぎず、余力を残して進めます。"),
        new("month", "YongKeTi", "外からの負担を受けやすい月です。無理な約束は控え、体調と足元を守ります。"),
        new("day", "YongShengTi", "人の助けや良い知らせを得やすい日です。頼み事や相談に向いています。"),
        new("day", "BiHe", "穏やかに過ごしやすい日です。いつもの手順を丁寧に守ると安心です。"),
        new("day", "TiKeYong", "手間はかかっても自分の手で進められる日です。後回しの用事を片づけるのに向いています。"),
        new("day", "TiShengYong", "気力や出費が出ていきやすい日です。引き受ける用事を絞り、早めに休みます。"),
        new("day", "YongKeTi", "外からの圧を受けやすい日です。大事な決定は急がず、落ち着いて過ごします。"),
    }.ToDictionary(e => (e.Period, e.Relation));

    /// <summary>
    /// One dictionary holds both kinds of external text, told apart by where AnyKey stands. The ten
    /// rows with AnyKey as the relation are the kind descriptions, in the same order as
    /// ExternalKinds. The six rows with AnyKey as the kind are the relation readings, including
    /// Unrecognized. FindExternalKind("日応") looks up (日応, *), and FindExternalRelation("BiHe")
    /// looks up (*, BiHe). Because no (*, *) row is written, asking for "*" through either method
    /// returns null.
    /// </summary>
    private static readonly IReadOnlyDictionary<(string, string), ExternalEntry> Externals = new ExternalEntry[]
    {
        new("方応", AnyKey, "方応は、問いを立てたときに意識した方角を八卦に置き換えて読む応です。"),
        new("日応", AnyKey, "日応は、問いを立てた日の十二支を八卦に置き換えて読む応です。"),
        new("刻応", AnyKey, "刻応は、問いを立てた時刻の十二支を八卦に置き換えて読む応です。"),
        new("外応", AnyKey, "外応は、そのとき目や耳に入った身の回りの出来事を八卦に置き換えて読む応です。"),
        new("天時応", AnyKey, "天時応は、そのときの天気や空模様を八卦に置き換えて読む応です。"),
        new("地理応", AnyKey, "地理応は、問いを立てた場所や目に入った地形を八卦に置き換えて読む応です。"),
        new("人事応", AnyKey, "人事応は、居合わせた人や目にした人の様子を八卦に置き換えて読む応です。"),
        new("動物応", AnyKey, "動物応は、見かけた動物や聞こえた鳴き声を八卦に置き換えて読む応です。"),
        new("静物応", AnyKey, "静物応は、目に入った物や道具を八卦に置き換えて読む応です。"),
        new("言語応", AnyKey, "言語応は、耳にした言葉を八卦に置き換えて読む応です。"),
        new(AnyKey, "YongShengTi", "その八卦が体を生じるため、見立てを後押しする兆しと読みます。"),
        new(AnyKey, "BiHe", "その八卦が体と同じ五行のため、見立てを穏やかに裏づけます。"),
        new(AnyKey, "TiKeYong", "体がその八卦を制するため、手間はかかっても自力で整えられる兆しと読みます。"),
        new(AnyKey, "TiShengYong", "体の力がその八卦へ流れるため、持ち出しや消耗に気をつける兆しと読みます。"),
        new(AnyKey, "YongKeTi", "その八卦が体を剋すため、備えを整えて慎重に動くよう促す兆しと読みます。"),
        new(AnyKey, "Unrecognized", "十応の対応表にない観測のため八卦には置き換えず、記録として残します。"),
    }.ToDictionary(e => (e.Kind, e.Relation));

    /// <summary>
    /// The compatibility texts are indexed by the same five relation ids, but each is worded from
    /// person A's body towards person B's body. For example, FindRelation("TiShengYong") returns
    /// the text for A's body producing B's, with A in the supporting role. As with every table
    /// here, a repeated id would throw while the type initializes.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, RelationEntry> Relations = new RelationEntry[]
    {
        new("YongShengTi", "Bの体がAの体を生じる関係で、AはBから支えや励ましを受けやすい間柄です。"),
        new("BiHe", "二人の体が同じ五行の比和で、気が合い、対等に協力し合える間柄です。"),
        new("TiKeYong", "Aの体がBの体を剋す関係で、Aが主導しやすい反面、押しつけにならない配慮が要ります。"),
        new("TiShengYong", "Aの体がBの体を生じる関係で、AがBを支え、尽くす側に回りやすい間柄です。"),
        new("YongKeTi", "Bの体がAの体を剋す関係で、AはBの意向に押されやすいため、考えを穏やかに伝えることが大切です。"),
    }.ToDictionary(e => e.Relation);
}
