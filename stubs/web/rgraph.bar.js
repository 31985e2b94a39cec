// Stand-in for RGraph's bar chart (RGraph.Bar), which no registry serves: Set keeps each setting
// (with or without its 'chart.' prefix) and Draw draws the bars on the canvas in the set colours,
// scaled between chart.ymin and chart.ymax, with the title above, the labels below each bar and,
// when chart.labels.above is set, each value above its bar.
var RGraph = {};

RGraph.Bar = function (id, data) {
    this.canvas = document.getElementById(id);
    this.data = data;
    this.properties = {};
};

RGraph.Bar.prototype.Set = function (name, value) {
    this.properties[name.replace(/^chart\./, '')] = value;
    return this;
};

RGraph.Bar.prototype.Draw = function () {
    var p = this.properties, data = this.data, canvas = this.canvas, context = canvas.getContext('2d');
    var left = p['gutter.left'] || 25, right = p['gutter.right'] || 25, top = p['gutter.top'] || 25, bottom = p['gutter.bottom'] || 25;
    var ymin = p['ymin'] || 0, ymax = p['ymax'] === undefined ? Math.max.apply(null, data) : p['ymax'];
    var colors = p['colors'] || ['red'], margin = p['hmargin'] || 0, textSize = p['text.size'] || 10;
    var font = [].concat(p['text.font'] || 'Arial').join(', ');
    var width = (canvas.width - left - right) / data.length, height = canvas.height - top - bottom;

    context.clearRect(0, 0, canvas.width, canvas.height);
    context.textAlign = 'center';
    if (p['title']) {
        context.fillStyle = p['title.color'] || '#000';
        context.font = (p['title.size'] || textSize) + 'px ' + font;
        context.fillText(p['title'], canvas.width / 2, top * (p['title.vpos'] || 0.5));
    }
    for (var i = 0; i < data.length; i++) {
        var barHeight = Math.max(0, Math.min(1, (data[i] - ymin) / (ymax - ymin))) * height;
        var x = left + i * width + margin, y = top + height - barHeight;
        context.fillStyle = p['colors.sequential'] ? colors[i % colors.length] : colors[0];
        context.fillRect(x, y, width - 2 * margin, barHeight);
        context.fillStyle = p['text.color'] || '#000';
        context.font = textSize + 'px ' + font;
        if (p['labels'] && p['labels'][i] !== undefined)
            context.fillText(p['labels'][i], x + width / 2 - margin, top + height + textSize + (p['xlabels.offset'] || 0));
        if (p['labels.above']) {
            context.font = (p['labels.above.size'] || textSize) + 'px ' + font;
            context.fillText((p['units.pre'] || '') + Number(data[i]).toFixed(p['labels.above.decimals'] || 0), x + width / 2 - margin, y - 4);
        }
    }
    return this;
};
